using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Com.weldaVo.iwSingleton;
using Microsoft.Win32;
using WeldaVo.Server.Rest.Service;
using weldaVo.iwObjects;

namespace WeldaVo.Server.Rest.Service.Tests
{
    /// <summary>
    /// The document-server stand-in, started once in this process on a free port with a temp
    /// data folder and the seed (library DB1, user ALICE); the settings (HKCU) point the
    /// server manager and the sign-in at it while the tests run.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string ServerName = "RestServiceTests";
        private readonly string _data = Path.Combine(Path.GetTempPath(), "workserver-" + Guid.NewGuid().ToString("N"));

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
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(WAppToken.SignInKey))
            {
                _userSignIn = new[] { key?.GetValue("User") as string, key?.GetValue("Password") as string };
            }
            SignInAs("ALICE", "alice-pw");
            for (int i = 0; i < 100 && !Answers(); i++)
            {
                Thread.Sleep(100);
            }
        }

        public string Url { get; }

        /// <summary>The user's own sign-in settings, put back when the tests end.</summary>
        private readonly string[] _userSignIn;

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

        public void SignInAs(string user, string password)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WAppToken.SignInKey))
            {
                key.SetValue("User", user);
                key.SetValue("Password", password);
            }
        }

        /// <summary>POST admin/{what} on the stand-in (expire-tokens, rotate-tokens); null when it does not answer.</summary>
        public string Admin(string what)
        {
            try
            {
                using (var web = new WebClient())
                {
                    return web.UploadString(Url + "admin/" + what, string.Empty);
                }
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>A REST client signed in as ALICE, the way the server object makes it.</summary>
        public iClientV2 Client()
        {
            var client = new iClientV2();
            client.Initialize(Url + WWeldaVoServer.RestApiPath, Url, null, null);
            if (client.AutoLogin() != 0)
            {
                throw new InvalidOperationException("sign-in failed: " + client.LastError);
            }
            return client;
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(WServerMgr.ServersKey + "\\" + ServerName, false);
            Registry.CurrentUser.DeleteSubKeyTree(WAppToken.SignInKey, false);
            if (_userSignIn[0] != null)
            {
                SignInAs(_userSignIn[0], _userSignIn[1]);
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
