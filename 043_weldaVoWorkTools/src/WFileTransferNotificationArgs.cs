namespace weldaVo.Work.Tools
{
    /// <summary>A notification about a file going to or coming from the server, with its local path.</summary>
    public class WFileTransferNotificationArgs : WNotificationArgs
    {
        /// <summary>The local file; a handler of a download notification may change where it goes.</summary>
        public string FilePath { get; set; }
    }
}
