using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwAgent.Tests
{
    /// <summary>
    /// The document-server stand-in for the agent's tests, started in this process on a free
    /// port: the seed with an Office integration file and an e-mail template among its setting
    /// files, and an update server folder (updates/updateinfo.json offering weldaVo Work Desktop
    /// 10.2.0 with its installer). The user's settings point the server manager, the sign-in and
    /// the update service at it; what the agent opens or starts is recorded instead.
    /// </summary>
    public sealed class AgentStandIn : IDisposable
    {
        public const string Product = "weldaVo Work Desktop for Windows";
        private readonly string _data = Path.Combine(Path.GetTempPath(), "agentserver-" + Guid.NewGuid().ToString("N"));
        private readonly Func<string, IfVelveMexProcess> _start = VelveMexProcess.Start;
        private readonly Func<System.Diagnostics.ProcessStartInfo, IfVelveMexProcess> _startInfo = VelveMexProcess.StartWithStartInfo;

        public AgentStandIn()
        {
            Directory.CreateDirectory(Path.GetTempPath());
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            string root = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(root, "stubs", "WorkServer", "seed.json")))
            {
                root = Path.GetDirectoryName(root);
            }
            JObject seed = JObject.Parse(File.ReadAllText(Path.Combine(root, "stubs", "WorkServer", "seed.json")));
            var files = (JArray)seed["setting_files"];
            files.Add(JObject.FromObject(new { category = "office", filename = "officeintegration", extension = "xml", type = "OfficeConfig", content = "<officeIntegration />" }));
            files.Add(JObject.FromObject(new { category = "email", filename = "reply", extension = "htm", type = "EmailTemplate", content = "<p>filed</p>" }));
            string seedFile = Path.Combine(Path.GetTempPath(), "agentseed-" + port + ".json");
            File.WriteAllText(seedFile, seed.ToString());
            Directory.CreateDirectory(Path.Combine(_data, "updates"));
            File.WriteAllText(Path.Combine(_data, "updates", "updateinfo.json"), new JObject
            {
                ["WhatIsNew"] = Url + "updates/whatsnew.html",
                ["UpdateChannels"] = new JObject
                {
                    ["SelectedChannel"] = "stable",
                    ["Channels"] = new JArray(new JObject
                    {
                        ["ID"] = "stable",
                        ["Description"] = "Stable",
                        ["Products"] = new JArray(new JObject { ["ID"] = Product, ["Description"] = "weldaVo Work Desktop", ["Version"] = "10.2.0", ["Installer"] = "wdw-setup.exe" })
                    })
                }
            }.ToString());
            File.WriteAllText(Path.Combine(_data, "updates", "wdw-setup.exe"), "installer");
            var args = new[] { "--port", port.ToString(), "--data", _data, "--seed", seedFile };
            new Thread(() => WorkServer.Program.Main(args)) { IsBackground = true }.Start();

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WServerMgr.ServersKey + "\\" + ServerName))
            {
                key.SetValue("Url", Url);
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\weldaVo\Work\10.0\Client\SignIn"))
            {
                key.SetValue("User", "ALICE");
                key.SetValue("Password", "alice-pw");
            }
            WServerMgr.Instance.Clear();
            for (int i = 0; i < 100 && !Answers(); i++)
            {
                Thread.Sleep(100);
            }
            VelveMexProcess.Start = name => Record(name);
            VelveMexProcess.StartWithStartInfo = info => Record(info.FileName);
        }

        public string Url { get; }

        public string ServerName => "AgentTests";

        /// <summary>The update server's folder.</summary>
        public string Updates => Path.Combine(_data, "updates");

        /// <summary>Where an iwl link of the agent goes instead of the link program; null records it only.</summary>
        public Action<string> OnLink { get; set; }

        /// <summary>What the agent opened or started (files, links, programs), in order.</summary>
        public List<string> Started { get; } = new List<string>();

        public List<string> TakeStarted()
        {
            lock (Started)
            {
                var names = new List<string>(Started);
                Started.Clear();
                return names;
            }
        }

        /// <summary>Waits until the condition holds (at most ten seconds); whether it does.</summary>
        public static bool WaitUntil(Func<bool> condition, int milliseconds = 30000)
        {
            for (int waited = 0; !condition(); waited += 100)
            {
                if (waited >= milliseconds)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        private IfVelveMexProcess Record(string name)
        {
            lock (Started)
            {
                Started.Add(name);
            }
            if (name.StartsWith("iwl:", StringComparison.OrdinalIgnoreCase))
            {
                OnLink?.Invoke(name);
            }
            return null;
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

        public void Dispose()
        {
            VelveMexProcess.Start = _start;
            VelveMexProcess.StartWithStartInfo = _startInfo;
            Registry.CurrentUser.DeleteSubKeyTree(WServerMgr.ServersKey + "\\" + ServerName, false);
            WServerMgr.Instance.Clear();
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
