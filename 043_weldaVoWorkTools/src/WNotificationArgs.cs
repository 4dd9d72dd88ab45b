using System;

namespace weldaVo.Work.Tools
{
    /// <summary>What a plug-in is told with a notification: the document and its server.</summary>
    public class WNotificationArgs : EventArgs
    {
        public WDocumentProfile DocumentProfile { get; set; }

        public string ServerName { get; set; }
    }
}
