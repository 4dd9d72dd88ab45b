using System.IO;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Downloads the server's Office integration configuration (Configs\OfficeIntegration), the options files the agent watches.</summary>
    public class WOfficeIntegrationConfigDownload : WConfigFileDownload
    {
        /// <summary>
        /// WOptionsFileWatcher searches changed paths for this name. Renaming it changes which
        /// changes the watcher reports.
        /// </summary>
        public const string FolderName = "OfficeIntegration";

        private WOfficeIntegrationConfigDownload(IiClientV2 restService, bool forceDownload)
            : base(restService, Path.Combine(ConfigFolder, FolderName), forceDownload)
        {
        }

        public static IWConfigDownload GetInstance(IiClientV2 restService, bool forceDownload)
        {
            return new WOfficeIntegrationConfigDownload(restService, forceDownload);
        }
    }
}
