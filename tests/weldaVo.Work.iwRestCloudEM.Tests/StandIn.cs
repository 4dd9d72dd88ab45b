using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Com.weldaVo.iwSingleton;
using dalveMex;
using Microsoft.Win32;
using weldaVo.iwObjects;

namespace weldaVo.Work.iwRestCloudEM.Tests
{
    /// <summary>
    /// The document-server stand-in, started in this process on a free port with a temp data
    /// folder and the seed (user ALICE); the settings (HKCU) point the server manager and the
    /// sign-in at it while the tests run, and the user's own sign-in settings are put back.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string ServerName = "CloudEMTests";
        private readonly string _data = Path.Combine(Path.GetTempPath(), "cem-workserver-" + Guid.NewGuid().ToString("N"));
        private readonly string[] _userSignIn;

        public StandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            string seed = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(seed, "stubs", "WorkServer", "seed.json")))
            {
                seed = Path.GetDirectoryName(seed);
            }
            var args = new[] { "--port", port.ToString(), "--data", _data, "--seed", Path.Combine(seed, "stubs", "WorkServer", "seed.json") };
            new Thread(() => WorkServer.Program.Main(args)) { IsBackground = true }.Start();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WServerMgr.ServersKey + "\\" + ServerName))
            {
                key.SetValue("Url", Url);
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WAppToken.SignInKey))
            {
                _userSignIn = new[] { key.GetValue("User") as string, key.GetValue("Password") as string };
                key.SetValue("User", "ALICE");
                key.SetValue("Password", "alice-pw");
            }
            for (int i = 0; i < 100 && !Answers(); i++)
            {
                Thread.Sleep(100);
            }
            WServerMgr.Instance.SetPreferredServer(WServerMgr.Instance.GetServerByServerName(ServerName));
        }

        public string Url { get; }

        /// <summary>ALICE's current token, from the connection manager.</summary>
        public string Token => ConnectionMgr.GetToken(false);

        public string CustomerID => ConnectionMgr.CurrentServer.CustomerID;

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

        /// <summary>Drops every token on the stand-in; the next call with the old one gets 401.</summary>
        public void ExpireTokens()
        {
            using (var web = new WebClient())
            {
                web.UploadString(Url + "admin/expire-tokens", string.Empty);
            }
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(WServerMgr.ServersKey + "\\" + ServerName, false);
            Registry.CurrentUser.DeleteSubKeyTree(WAppToken.SignInKey, false);
            if (_userSignIn[0] != null)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WAppToken.SignInKey))
                {
                    key.SetValue("User", _userSignIn[0]);
                    key.SetValue("Password", _userSignIn[1] ?? string.Empty);
                }
            }
            try
            {
                Directory.Delete(_data, true);
            }
            catch (IOException)
            {
                // The server may still hold a file open; the temp folder is left.
            }
        }
    }
}
