namespace weldaVo.iwObjects
{
    public static partial class WGlobals
    {
        /// <summary>The factory of drive documents; settable for a drive-syncing client.</summary>
        public static WDriveDocumentFactory DriveDocumentFactory { get; set; } = new WDriveDocumentFactory();
    }
}
