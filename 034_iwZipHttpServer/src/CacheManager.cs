using System;
using System.IO;
using System.Net;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace iwZipHttpServer
{
    /// <summary>
    /// Keeps copies of a server's web client files (<see cref="FilesToDownload"/>) in the cache
    /// folder (LocalAppData\weldaVo\Work\Cache\&lt;server host&gt;); a copy is fetched again when
    /// the server's file is newer. A file the server does not have is skipped.
    /// </summary>
    public static class CacheManager
    {
        /// <summary>
        /// The folder is worked out again on each read, so it follows the current user's
        /// LocalApplicationData.
        /// </summary>
        public static string CacheFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "weldaVo", "Work", "Cache");

        public static void CacheFiles(IiClientV2 restService)
        {
            Uri server = new Uri(restService.ServerUrl);
            foreach (string name in FilesToDownload.GetFilenamesToDownload())
            {
                // Port colons become underscores so the host can be a folder name: "srv:8443" is
                // cached under "srv_8443".
                string path = Path.Combine(CacheFolder, server.Authority.Replace(':', '_'), name.Replace('/', Path.DirectorySeparatorChar));
                var request = (HttpWebRequest)WebRequest.Create(new Uri(server, name));
                if (File.Exists(path))
                {
                    // The request is conditional only when a copy exists. The stored write time
                    // comes from the server's Last-Modified header, set below.
                    request.IfModifiedSince = File.GetLastWriteTime(path);
                }
                try
                {
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        // The folder is created only once a file has come back, so 304 and 404
                        // leave nothing on disk.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        using (Stream file = File.Create(path))
                        {
                            response.GetResponseStream().CopyTo(file);
                        }
                        // The server's time is stored so that the next If-Modified-Since sends the
                        // server's own value back.
                        File.SetLastWriteTime(path, response.LastModified);
                        Log.Info($"cached {request.RequestUri} in {path}");
                    }
                }
                catch (WebException e) when (e.Response is HttpWebResponse answer && (answer.StatusCode == HttpStatusCode.NotModified || answer.StatusCode == HttpStatusCode.NotFound))
                {
                    Log.Debug($"{request.RequestUri}: {answer.StatusCode}");
                }
            }
        }
    }
}
