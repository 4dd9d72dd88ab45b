/*
 * An Office document that is an Excel workbook. It adds the file format, a protection check and a
 * Save call.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>An Excel workbook.</summary>
    public interface IWExcelDocument : IWOfficeDocument
    {
        int FileFormat { get; }
        bool IsProtected();
        /// <summary>
        /// cancel is passed by ref, so Save can set it for the caller as well as return a bool.
        /// </summary>
        bool Save(bool saveAs, ref bool cancel);
    }
}
