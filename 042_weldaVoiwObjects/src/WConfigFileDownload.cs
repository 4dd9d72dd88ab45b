using System;
using System.Collections.Generic;
using System.IO;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Downloads the server's setting files of one category into a folder under the client's
    /// configuration folder. A file whose local copy carries the server's time is left as it is,
    /// unless every file is to be downloaded again; each copy gets the server's time.
    /// </summary>
    public abstract class WConfigFileDownload : IWConfigDownload
    {
        private readonly IiClientV2 _restService;
        private readonly bool _forceDownload;

        protected WConfigFileDownload(IiClientV2 restService, string folder, bool forceDownload)
        {
            _restService = restService;
            Folder = folder;
            _forceDownload = forceDownload;
        }

        /// <summary>The client's configuration folder (AppData\weldaVo\Work\Configs).</summary>
        public static string ConfigFolder => SysWorkFolder.ConfigureFolder;

        public string Folder { get; }

        /// <summary>Throws once all files were tried when one could not be downloaded.</summary>
        public virtual void ExecuteDownload(IWConfigFileInfos configFileInfos)
        {
            if (configFileInfos == null)
            {
                return;
            }
            Directory.CreateDirectory(Folder);
            var failed = new List<string>();
            foreach (IWConfigFileInfo info in configFileInfos)
            {
                string path = Path.Combine(Folder, info.filename + "." + info.extension);
                DateTime serverTime = DateTime.SpecifyKind(info.last_modified, DateTimeKind.Utc);
                if (!_forceDownload && File.Exists(path) && File.GetLastWriteTimeUtc(path) == serverTime)
                {
                    continue;
                }
                string error = null;
                if (_restService.GetSettingFile(info.uri, path, ref error) == 0)
                {
                    if (info.last_modified != DateTime.MinValue)
                    {
                        File.SetLastWriteTimeUtc(path, serverTime);
                    }
                    Log.Info($"downloaded {info.uri} to {path}");
                }
                else
                {
                    failed.Add($"{info.uri}: {error}");
                }
            }
            if (failed.Count > 0)
            {
                throw new IOException("cannot download " + string.Join("; ", failed));
            }
        }
    }
}
