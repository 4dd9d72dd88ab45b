using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// Result of IWAddinDetectConflictWithDrive.DetectConflict.
    /// </summary>
    public enum IWDetectDriveConflict
    {
        NoConflict,
        Conflict
    }

    /// <summary>
    /// A command that checks a file just opened against its drive copy and says which files to
    /// close, open or fetch again.
    /// </summary>
    public interface IWAddinDetectConflictWithDrive : IWAddinBaseInterface3
    {
        /// <summary>The file that was opened.</summary>
        IWAddinFile FileOpened { get; set; }

        /// <summary>Close the opened file, keeping ExistingOpenedFile.</summary>
        bool CloseSource { get; }

        /// <summary>Close the opened file and open it again from the server.</summary>
        bool CloseAndReopen { get; }

        /// <summary>The copy of the document that was already open, or null.</summary>
        IWIntegratedDocument ExistingOpenedFile { get; }

        /// <summary>Full name of a file to close, or empty.</summary>
        string TargetFile2Close { get; }

        /// <summary>Full name of a file to open, or empty.</summary>
        string TargetFile2Open { get; }

        /// <summary>A document to fetch from the server and open, or null.</summary>
        IWDocument TargetFile2DownloadAndOpen { get; }

        IWDetectDriveConflict DetectConflict();
    }
}
