using System.Diagnostics.CodeAnalysis;

namespace weldaVo.Share.Rest
{
    /// <summary>
    /// File related event generic event argument class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FileUploadEventArgs : System.EventArgs
    {
        /// <summary>
        /// Full File Path.
        /// </summary>
        public string File { get; }

        /// <summary>
        /// Percentage complete.
        /// </summary>
        public int ProgressPercentage { get; }

        /// <summary>
        /// The percentage is stored as given and is not clamped, so any range check belongs to the
        /// caller that reports progress.
        /// </summary>
        public FileUploadEventArgs(string file, int percentage)
        {
            File = file;
            ProgressPercentage = percentage;
        }
    }

    /// <summary>
    /// File download event argument class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FileDownloadEventArgs : FileUploadEventArgs
    {
        /// <summary>
        /// Download progress reuses the upload shape, which lets one handler read both kinds of
        /// events.
        /// </summary>
        public FileDownloadEventArgs(string file, int percentage) : base(file, percentage)
        {
        }
    }
}
