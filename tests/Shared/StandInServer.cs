using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace weldaVo.TestSupport
{
    /// <summary>
    /// The document-server stand-in (stubs/WorkServer) started in this process on a free port, its
    /// data in a temp folder (Root/server) and seeded from stubs/WorkServer/seed.json or from an
    /// edited copy of it; it answers before the constructor returns. Dispose deletes Root.
    /// </summary>
    public class StandInServer : IDisposable
    {
        public StandInServer(JObject seed = null, string root = null)
        {
            Root = root ?? Path.Combine(Path.GetTempPath(), "workserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            string seedFile = SeedFile;
            if (seed != null)
            {
                seedFile = Path.Combine(Root, "seed.json");
                File.WriteAllText(seedFile, seed.ToString());
            }
            int port = FreePort();
            Url = $"http://127.0.0.1:{port}/";
            var args = new[] { "--port", port.ToString(), "--data", Data, "--seed", seedFile };
            new Thread(() => WorkServer.Program.Main(args)) { IsBackground = true }.Start();
            for (int i = 0; i < 100 && !Answers(); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>stubs/WorkServer/seed.json, found above the test's folder.</summary>
        public static string SeedFile
        {
            get
            {
                string root = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(root, "stubs", "WorkServer", "seed.json")))
                {
                    root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
                }
                return Path.Combine(root, "stubs", "WorkServer", "seed.json");
            }
        }

        /// <summary>The seed (library DB1, user ALICE), to edit and hand to the constructor.</summary>
        public static JObject Seed() => JObject.Parse(File.ReadAllText(SeedFile));

        public string Url { get; }

        /// <summary>The temp folder of this stand-in; the server keeps its state in Data.</summary>
        public string Root { get; }

        public string Data => Path.Combine(Root, "server");

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private bool Answers()
        {
            try
            {
                WebRequest.Create(Url).GetResponse().Close();
                return true;
            }
            catch (WebException e)
            {
                return e.Response != null;
            }
        }

        /// <summary>Signs in over HTTP (as ALICE unless told otherwise); the token.</summary>
        public string Login(string user = "ALICE", string password = "alice-pw")
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + "work/api/v2/session/login");
            request.Method = "POST";
            request.ContentType = "application/json";
            byte[] body = Encoding.UTF8.GetBytes(new JObject { ["user_id"] = user, ["password"] = password }.ToString());
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (var response = request.GetResponse())
            {
                return response.Headers["X-Auth-Token"];
            }
        }

        /// <summary>POST admin/{what}: expire-tokens drops every token, rotate-tokens replaces each at its next use.</summary>
        public void Admin(string what)
        {
            using (var web = new WebClient())
            {
                web.UploadString(Url + "admin/" + what, string.Empty);
            }
        }

        public virtual void Dispose()
        {
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
                // The server may still hold a file open; the temp folder is left.
            }
        }
    }
}
