namespace weldaVo.iwObjects
{
    public static partial class WOptionsSettings
    {
        /// <summary>Whether linking repository documents as OLE objects is on ("OleLinking" options; off when missing).</summary>
        public static class OleLinking
        {
            public static bool FeatureEnabled => WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "OleLinking", "FeatureEnabled", false);

            public static bool OptionEnabled => WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "OleLinking", "OptionEnabled", false);

            /// <summary>
            /// When linking is on for drive documents ("OleLinking", "DriveEnabled"), writes the
            /// servers' addresses to the link configuration (Configs\oleLinkServers.xml), in the
            /// background.
            /// </summary>
            public static System.Threading.Tasks.Task FeatureEnabledOnDriveAsync()
            {
                if (!FeatureEnabled || !WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "OleLinking", "DriveEnabled", false))
                {
                    return System.Threading.Tasks.Task.CompletedTask;
                }
                return System.Threading.Tasks.Task.Run(() =>
                {
                    var servers = new System.Xml.Linq.XElement("servers");
                    foreach (IWInterfaces.IWWeldaVoServer server in WServerMgr.Instance.AllServers)
                    {
                        servers.Add(new System.Xml.Linq.XElement("server", new System.Xml.Linq.XAttribute("name", server.Display_name), new System.Xml.Linq.XAttribute("url", server.Url)));
                    }
                    string folder = System.IO.Path.GetDirectoryName(NativeFilePicker.ConfigFilePath);
                    System.IO.Directory.CreateDirectory(folder);
                    servers.Save(System.IO.Path.Combine(folder, "oleLinkServers.xml"));
                });
            }
        }
    }
}
