using System;
using Microsoft.Win32;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The servers of this client and the preferred one, read from the settings: each sub-key
    /// of HKCU\Software\weldaVo\Work\10.0\Client\Servers is a server, named by the key, whose
    /// "Url" value is its address (e.g. http://127.0.0.1:18930/). The first one (by name) is
    /// the preferred server.
    /// </summary>
    public class WServerMgr : IWServerMgr
    {
        public const string ServersKey = @"Software\weldaVo\Work\10.0\Client\Servers";

        private static readonly Lazy<WServerMgr> _instance = new Lazy<WServerMgr>(() => new WServerMgr());
        private readonly object _lock = new object();
        private WWeldaVoServers _servers;

        public static WServerMgr Instance => _instance.Value;

        public IWWeldaVoServers AllServers
        {
            get
            {
                lock (_lock)
                {
                    return _servers ?? (_servers = ReadServers());
                }
            }
        }

        /// <summary>The server options, by group; empty until options are read for the servers.</summary>
        public IWOptions Options { get; } = new WOptions();

        public IWWeldaVoServer PreferredServer => AllServers.Count > 0 ? AllServers.Item(0) : null;

        public event EventHandler PreferredServerChanged;

        /// <summary>Forgets the servers; the next use reads them from the settings again.</summary>
        public void Clear()
        {
            lock (_lock)
            {
                _servers = null;
            }
            PreferredServerChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The server the object came from (by its server name), else the preferred server.</summary>
        public IWWeldaVoServer GetServer(IWObject wObject)
        {
            if (wObject == null)
            {
                return null;
            }
            return string.IsNullOrEmpty(wObject.ServerName) ? PreferredServer : AllServers.ItemByID(wObject.ServerName);
        }

        private static WWeldaVoServers ReadServers()
        {
            var servers = new WWeldaVoServers();
            var names = RegistryHandler.GetSubKeyNames(RegistryHive.CurrentUser, RegistryView.Default, ServersKey);
            names.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string name in names)
            {
                string url = RegistryHandler.GetStringValue(ServersKey + "\\" + name, "Url");
                if (UrlUtil.IsValidURL(url))
                {
                    servers.Add(new WWeldaVoServer(name, url));
                }
                else
                {
                    Log.Warn($"server '{name}' has no valid Url value under {ServersKey}");
                }
            }
            return servers;
        }
    }
}
