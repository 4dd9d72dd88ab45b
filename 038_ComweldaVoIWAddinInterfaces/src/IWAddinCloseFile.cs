using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A command that handles a repository file being closed (save, check in, release).
    /// </summary>
    public interface IWAddinCloseFile
    {
        IWAddinFile ActiveFile { get; set; }

        string FileName { get; set; }

        IWEnumSaveDisposition FileSaveDisposition { get; set; }

        IWAddinFile ReturnWDocument { get; set; }
    }
}
