using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace weldaVo.Work.FileUpload.Tests
{
    /// <summary>
    /// The document-server stand-in (stubs/WorkServer), started once in this process on a free
    /// port with a temp data folder and the seed file; sign-in as the seeded user, and what the
    /// share service holds for that user.
    /// </summary>
    public static class ShareServer
    {
        public static readonly string Root;
        public static readonly string ShareUrl;

        static ShareServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string seed = AppDomain.CurrentDomain.BaseDirectory;
            while (!System.IO.File.Exists(Path.Combine(seed, "stubs", "WorkServer", "seed.json")))
            {
                seed = Path.GetDirectoryName(seed.TrimEnd(Path.DirectorySeparatorChar));
            }
            string data = Path.Combine(Path.GetTempPath(), "fileupload-tests-" + Guid.NewGuid().ToString("N"));
            var server = new Thread(() => WorkServer.Program.Main(new[] { "--port", port.ToString(), "--data", data, "--seed", Path.Combine(seed, "stubs", "WorkServer", "seed.json") })) { IsBackground = true };
            server.Start();
            Root = $"http://127.0.0.1:{port}/";
            ShareUrl = Root + "share/api/v2/";
            for (int i = 0; i < 100 && !Answers(); i++)
            {
                Thread.Sleep(100);
            }
        }

        static bool Answers()
        {
            try { using (WebRequest.Create(Root + "work/web/version-info").GetResponse()) { } }
            catch (WebException e) when (e.Response != null) { return true; }
            catch (WebException) { return false; }
            return true;
        }

        /// <summary>Signs ALICE in; the token is the single sign-on token of the share service.</summary>
        public static string SignIn()
        {
            var request = (HttpWebRequest)WebRequest.Create(Root + "work/api/v2/session/login");
            request.Method = "POST";
            request.ContentType = "application/json";
            byte[] body = Encoding.UTF8.GetBytes("{\"user_id\":\"ALICE\",\"password\":\"alice-pw\"}");
            using (var stream = request.GetRequestStream()) { stream.Write(body, 0, body.Length); }
            using (var response = request.GetResponse()) { return response.Headers["X-Auth-Token"]; }
        }

        public static void ExpireTokens()
        {
            var request = WebRequest.Create(Root + "admin/expire-tokens");
            request.Method = "POST";
            request.ContentLength = 0;
            using (request.GetResponse()) { }
        }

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
