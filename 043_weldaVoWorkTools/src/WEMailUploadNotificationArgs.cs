namespace weldaVo.Work.Tools
{
    /// <summary>A notification that an e-mail is about to be uploaded: its saved file; a plug-in may cancel the upload.</summary>
    public class WEMailUploadNotificationArgs : WFileTransferNotificationArgs
    {
        public string FileName { get; set; }

        public bool Cancel { get; set; }
    }
}
