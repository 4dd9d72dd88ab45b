using weldaVo.IWInterfaces;

namespace weldaVo.Work.Tools
{
    /// <summary>Two documents about to be compared; plug-ins may cancel the compare.</summary>
    public class WDocumentCompareEventArgs : WNotificationArgs
    {
        public IWDocumentProfile OriginalDocumentProfile { get; set; }

        public IWDocumentProfile RevisedDocumentProfile { get; set; }

        public bool Cancel { get; set; }
    }
}
