/*
 * Lists the server's "plugins" setting files over the REST service and hands that list to a nested
 * downloader that writes into the Plugins subfolder of the server's folder.
 */
using System.IO;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Downloads the server's plugins (its setting files of category "plugins") into Configs\&lt;server&gt;\Plugins.</summary>
    public class WPluginDownload : WServerDownload
    {
        /// <summary>
        /// With no service or server name given here, ExecuteDownload takes both from the cookie's
        /// server.
        /// </summary>
        public WPluginDownload() : base(null, null)
        {
        }

        protected override void Download(IWWeldaVoServer server, string folder)
        {
            string json = null;
            RestService.GetSettingFilesInfo("plugins", out IWConfigFileInfos infos, ref json);
            new PluginFiles(RestService, Path.Combine(folder, "Plugins")).ExecuteDownload(infos);
        }

        private class PluginFiles : WConfigFileDownload
        {
            public PluginFiles(IiClientV2 restService, string folder) : base(restService, folder, false)
            {
            }
        }
    }
}
