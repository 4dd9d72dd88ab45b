namespace weldaVo.Work.Tools
{
    /// <summary>What plug-ins are told about an action on an Office document; they may cancel it.</summary>
    public class WOfficeEventArgs : WNotificationArgs
    {
        public object OfficeDocument { get; set; }

        public EventOrigin EventOrigin { get; set; }

        public bool Cancel { get; set; }
    }
}
