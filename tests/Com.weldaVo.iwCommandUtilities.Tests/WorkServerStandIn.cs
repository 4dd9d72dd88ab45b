using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Com.weldaVo.iwSingleton;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwCommandUtilities.Tests
{
    /// <summary>
    /// The document-server stand-in started in-process on a free port, with a second user and a
    /// shared document added to its seed, registered as a server and signed in as ALICE.
    /// </summary>
    public sealed class WorkServerStandIn : IDisposable
    {
        private readonly string ServerName = "StandIn" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string _data = Path.Combine(Path.GetTempPath(), "workserver-" + Guid.NewGuid().ToString("N"));
        private readonly object[] _signIn;

        public WorkServerStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "WorkServer", "seed.json")))
            {
                root = Path.GetDirectoryName(root);
            }
            JObject seed = JObject.Parse(File.ReadAllText(Path.Combine(root, "stubs", "WorkServer", "seed.json")));
            ((JArray)seed["users"]).Add(JObject.Parse("{'id':'BOB','password':'bob-pw','full_name':'Bob Example','email':'bob@example.test','preferred_database':'DB1'}"));
            ((JArray)seed["documents"]).Add(JObject.Parse("{'id':'DB1!3.1','parent_id':'DB1!2','name':'Contract','extension':'docx','author':'ALICE','default_security':'view',"
                + "'user_trustees':[{'id':'BOB','access':'read_write'}],'group_trustees':[{'id':'LAWYERS','access':'read'}],'content':'terms'}"));
            Directory.CreateDirectory(_data);
            string seedFile = Path.Combine(_data, "seed.json");
            File.WriteAllText(seedFile, seed.ToString());
            var args = new[] { "--port", port.ToString(), "--data", Path.Combine(_data, "state"), "--seed", seedFile };
            new Thread(() => WorkServer.Program.Main(args)) { IsBackground = true }.Start();

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WServerMgr.ServersKey + "\\" + ServerName))
            {
                key.SetValue("Url", $"http://127.0.0.1:{port}/");
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WAppToken.SignInKey))
            {
                _signIn = new[] { key.GetValue("User"), key.GetValue("Password") };
                key.SetValue("User", "ALICE");
                key.SetValue("Password", "alice-pw");
            }
            WServerMgr.Instance.Clear();
            Server = WServerMgr.Instance.AllServers.ItemByID(ServerName);
            string error = null;
            for (int i = 0, code = -1; code != 0; i++)
            {
                if (i == 100)
                {
                    throw new InvalidOperationException("sign-in failed: " + error);
                }
                Thread.Sleep(100);
                Server.AutoLogin(out code, out error, true);
            }
        }

        public IWWeldaVoServer Server { get; }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(WServerMgr.ServersKey + "\\" + ServerName, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WAppToken.SignInKey))
            {
                foreach (var value in new[] { "User", "Password" })
                {
                    object saved = _signIn[value == "User" ? 0 : 1];
                    if (saved == null)
                    {
                        key.DeleteValue(value, false);
                    }
                    else
                    {
                        key.SetValue(value, saved);
                    }
                }
            }
            WServerMgr.Instance.Clear();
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
