/*
 * Fetches the server's system configuration through the REST client and passes its raw JSON and
 * result code to Save as sysconfig.json.
 */
using System.IO;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Downloads the server's system configuration (Configs\&lt;server&gt;\sysconfig.json).</summary>
    public class WSysConfig : WServerDownload
    {
        public WSysConfig(IiClientV2 restService, string serverDisplayName) : base(restService, serverDisplayName)
        {
        }

        protected override void Download(IWWeldaVoServer server, string folder)
        {
            // The dictionary form is discarded; only the JSON text is kept.
            int result = RestService.GetConfigurations(out _, out string json);
            Save(result, json, Path.Combine(folder, "sysconfig.json"));
        }
    }
}
