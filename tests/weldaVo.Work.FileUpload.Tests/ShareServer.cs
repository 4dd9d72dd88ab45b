using System;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using weldaVo.TestSupport;

namespace weldaVo.Work.FileUpload.Tests
{
    /// <summary>
    /// The document-server stand-in (tests/Shared), started once in this process with the seed
    /// file; sign-in as the seeded user, and what the share service holds for that user.
    /// </summary>
    public static class ShareServer
    {
        private static readonly StandInServer Server = new StandInServer();
        public static readonly string ShareUrl = Server.Url + "share/api/v2/";

        /// <summary>Signs ALICE in; the token is the single sign-on token of the share service.</summary>
        public static string SignIn() => Server.Login();

        public static void ExpireTokens() => Server.Admin("expire-tokens");

        /// <summary>GET of a share path in a session of its own, or of an absolute URL (a message link) without one.</summary>
        public static JObject Get(string pathOrUrl)
        {
            var request = (HttpWebRequest)WebRequest.Create(pathOrUrl.StartsWith("http") ? pathOrUrl : ShareUrl + pathOrUrl);
            if (!pathOrUrl.StartsWith("http"))
            {
                var session = (HttpWebRequest)WebRequest.Create(ShareUrl + "sessions");
                session.Method = "POST";
                session.ContentLength = 0;
                session.Headers["X-SSO-Token"] = SignIn();
                using (var response = session.GetResponse())
                {
                    request.Headers["X-Auth-Token"] = response.Headers["X-Auth-Token"];
                    request.Headers["X-Client-Id"] = response.Headers["X-Client-Id"];
                }
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        /// <summary>A new file of the given size in a fresh temp folder.</summary>
        public static string File(string name, int size)
        {
            string folder = Path.Combine(Path.GetTempPath(), "fileupload-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            System.IO.File.WriteAllBytes(path, bytes);
            return path;
        }
    }
}
