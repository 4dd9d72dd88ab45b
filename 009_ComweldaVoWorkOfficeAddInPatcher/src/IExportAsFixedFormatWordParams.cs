/*
 * Adds the arguments of Word's Document.ExportAsFixedFormat to the output file name that
 * IExportAsFixedFormatParams carries.
 */
using Com.weldaVo.iwAddinObjects;
using Microsoft.Office.Interop.Word;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>The options of Word's export of a document as PDF or XPS.</summary>
    public interface IExportAsFixedFormatWordParams : IExportAsFixedFormatParams
    {
        /// <summary>
        /// This is the only setter in the interface, so a caller can switch between PDF and XPS;
        /// everything else is read-only here.
        /// </summary>
        WdExportFormat ExportFormat { get; set; }
        OptimizeFor ExportOptimizeFor { get; }
        WdExportRange Range { get; }
        int From { get; }
        int To { get; }
        WdExportItem Item { get; }
        bool IncludeDocProps { get; }
        bool KeepIRM { get; }
        WdExportCreateBookmarks CreateBookmarks { get; }
        bool DocStructureTags { get; }
        bool BitmapMissingFonts { get; }
        bool UseISO19005_1 { get; }
        object FixedFormatExtClassPtr { get; }
    }
}
