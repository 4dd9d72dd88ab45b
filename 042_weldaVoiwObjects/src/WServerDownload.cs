using System;
using System.IO;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// One of the background agent's downloads from a signed-in server into the server's folder
    /// under the configuration folder (Configs\&lt;server&gt;). A download runs at most once a
    /// day per server unless the threshold is ignored.
    /// </summary>
    public abstract class WServerDownload
    {
        protected WServerDownload(IiClientV2 restService, string serverDisplayName)
        {
            RestService = restService;
            ServerDisplayName = serverDisplayName;
        }

        protected IiClientV2 RestService { get; private set; }

        protected string ServerDisplayName { get; private set; }

        /// <summary>Download even when the last download was less than a day ago.</summary>
        public bool IgnoreTimeThreshold { get; set; }

        public static string FolderOf(string serverDisplayName) => Path.Combine(WConfigFileDownload.ConfigFolder, serverDisplayName ?? string.Empty);

        /// <summary>Downloads from the cookie's server (the one given at creation, else the cookie's).</summary>
        public void ExecuteDownload(int procId, WAdministrativeDownloadCookie cookie)
        {
            IWWeldaVoServer server = cookie?.Server;
            RestService = RestService ?? server?.RestService;
            ServerDisplayName = ServerDisplayName ?? server?.Display_name;
            if (RestService == null)
            {
                throw new ArgumentException("no server to download from", nameof(cookie));
            }
            string folder = FolderOf(ServerDisplayName);
            string stamp = Path.Combine(folder, "." + GetType().Name);
            if (!IgnoreTimeThreshold && File.Exists(stamp) && DateTime.UtcNow - File.GetLastWriteTimeUtc(stamp) < TimeSpan.FromDays(1))
            {
                Log.Debug($"{GetType().Name}: downloaded less than a day ago");
                return;
            }
            Directory.CreateDirectory(folder);
            Download(server, folder);
            File.WriteAllText(stamp, procId.ToString());
        }

        protected abstract void Download(IWWeldaVoServer server, string folder);

        /// <summary>Writes what the server answered; throws when it did not.</summary>
        protected static void Save(int result, string json, string path)
        {
            if (result != 0 || string.IsNullOrEmpty(json))
            {
                throw new IOException($"no answer for {Path.GetFileName(path)}: {json}");
            }
            File.WriteAllText(path, json);
            Log.Info("wrote " + path);
        }
    }
}
