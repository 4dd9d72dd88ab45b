namespace weldaVo.Work.Tools
{
    /// <summary>A document about to be saved to the server: the profile it gets, and whether as a new version of the old one.</summary>
    public class WOfficeSaveAsEventArgs : WOfficeEventArgs
    {
        public WDocumentProfile NewDocumentProfile { get; set; }

        public bool AsNewVersion { get; set; }
    }
}
