using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace iwFilePicker.Tests
{
    /// <summary>
    /// The document-server stand-in started in this process on a free port with the seed
    /// (library DB1, user ALICE), and a server object of the client signed in to it, as the
    /// picker's callers hand it over.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private const string ServerName = "PickerTests";
        private readonly string _data = Path.Combine(Path.GetTempPath(), "workserver-" + Guid.NewGuid().ToString("N"));

        public StandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = $"http://127.0.0.1:{port}/";
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "WorkServer", "seed.json")))
            {
                root = Path.GetDirectoryName(root);
            }
            var args = new[] { "--port", port.ToString(), "--data", _data, "--seed", Path.Combine(root, "stubs", "WorkServer", "seed.json") };
            new Thread(() => WorkServer.Program.Main(args)) { IsBackground = true }.Start();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WServerMgr.ServersKey + "\\" + ServerName))
            {
                key.SetValue("Url", url);
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\weldaVo\Work\10.0\Client\SignIn"))
            {
                key.SetValue("User", "ALICE");
                key.SetValue("Password", "alice-pw");
            }
            Server = WServerMgr.Instance.GetServerByServerName(ServerName) ?? WServerMgr.Instance.PreferredServer;
            for (int i = 0; i < 100 && !Server.Connected; i++)
            {
                Server.AutoLogin(out _, out _, true);
                Thread.Sleep(100);
            }
        }

        public IWWeldaVoServer Server { get; }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(WServerMgr.ServersKey + "\\" + ServerName, false);
            try
            {
                Directory.Delete(_data, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
