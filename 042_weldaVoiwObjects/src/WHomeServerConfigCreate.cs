using System.IO;
using Newtonsoft.Json;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Writes the home server's configuration file (Configs\HomeServer\server.json: the address
    /// of the server the client's configuration comes from) when the server lists no
    /// configuration files.
    /// </summary>
    public class WHomeServerConfigCreate : IWConfigDownload
    {
        private readonly IiClientV2 _restService;

        private WHomeServerConfigCreate(IiClientV2 restService)
        {
            _restService = restService;
        }

        public static string Folder => Path.Combine(WConfigFileDownload.ConfigFolder, "HomeServer");

        public static IWConfigDownload GetInstance(IiClientV2 restService)
        {
            return new WHomeServerConfigCreate(restService);
        }

        public void ExecuteDownload(IWConfigFileInfos configFileInfos)
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, "server.json");
            File.WriteAllText(path, JsonConvert.SerializeObject(new { url = _restService.ServerUrl, customer_id = _restService.CustomerID }));
            Log.Info("wrote " + path);
        }
    }
}
