namespace weldaVo.iwObjects
{
    /// <summary>
    /// One product of an update channel: as the update server lists it (version and installer
    /// file) and as found on this machine (installed, up to date, updated by the last install).
    /// </summary>
    public class WIPCUpdatedProductDetail
    {
        /// <summary>The product's key under the Uninstall settings.</summary>
        public string ID { get; set; }

        public string Description { get; set; }

        public bool Installed { get; set; }

        public bool UpToDate { get; set; }

        public bool Updated { get; set; }

        /// <summary>The version the channel offers, e.g. "10.2.1".</summary>
        public string Version { get; set; }

        /// <summary>The installer's file name on the update server.</summary>
        public string Installer { get; set; }
    }
}
