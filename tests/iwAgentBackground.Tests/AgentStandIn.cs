using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using weldaVo.TestSupport;
using weldaVo.Utilities;

namespace weldaVo.iwAgent.Tests
{
    /// <summary>
    /// The document-server stand-in (tests/Shared) for the agent's tests: the seed with an Office
    /// integration file and an e-mail template among its setting files, and an update server
    /// folder (updates/updateinfo.json offering weldaVo Work Desktop 10.2.0 with its installer).
    /// What the agent opens or starts is recorded instead.
    /// </summary>
    public sealed class AgentStandIn : WorkServerStandIn
    {
        public const string Product = "weldaVo Work Desktop for Windows";
        private readonly Func<string, IfVelveMexProcess> _start = VelveMexProcess.Start;
        private readonly Func<System.Diagnostics.ProcessStartInfo, IfVelveMexProcess> _startInfo = VelveMexProcess.StartWithStartInfo;

        public AgentStandIn() : base("AgentTests", SettingFiles())
        {
            Directory.CreateDirectory(Updates);
            File.WriteAllText(Path.Combine(Updates, "updateinfo.json"), new JObject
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
            File.WriteAllText(Path.Combine(Updates, "wdw-setup.exe"), "installer");
            StartForReal = false;
        }

        /// <summary>Whether what the agent opens or starts is started for real instead of recorded.</summary>
        public bool StartForReal
        {
            set
            {
                VelveMexProcess.Start = value ? _start : Record;
                VelveMexProcess.StartWithStartInfo = value ? _startInfo : info => Record(info.FileName);
            }
        }

        private static JObject SettingFiles()
        {
            JObject seed = Seed();
            var files = (JArray)seed["setting_files"];
            files.Add(JObject.FromObject(new { category = "office", filename = "officeintegration", extension = "xml", type = "OfficeConfig", content = "<options><option name=\"workagent\"><key name=\"UpdateCountdownInDays\">7</key></option></options>" }));
            files.Add(JObject.FromObject(new { category = "email", filename = "reply", extension = "htm", type = "EmailTemplate", content = "<p>filed</p>" }));
            return seed;
        }

        /// <summary>The update server's folder.</summary>
        public string Updates => Path.Combine(Data, "updates");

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

        public override void Dispose()
        {
            StartForReal = true;
            base.Dispose();
        }
    }
}
