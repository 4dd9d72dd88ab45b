using System;
using System.IO;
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

        /// <summary>The same manager, for the callers that look servers up by name or library.</summary>
        public static WServerMgr InstanceEx => Instance;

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

        private readonly WOptions _options = new WOptions();

        /// <summary>
        /// The server options, by group: those of the Office integration files the agent downloads
        /// (Configs\OfficeIntegration, read again when they change) and those a caller adds.
        /// </summary>
        public IWOptions Options
        {
            get
            {
                _options.Load(Path.Combine(WConfigFileDownload.ConfigFolder, WOfficeIntegrationConfigDownload.FolderName));
                return _options;
            }
        }

        private IWWeldaVoServer _preferredServer;

        /// <summary>The server chosen with <see cref="SetPreferredServer"/>, else the first one.</summary>
        public IWWeldaVoServer PreferredServer => _preferredServer ?? (AllServers.Count > 0 ? AllServers.Item(0) : null);

        /// <summary>Makes the server (one of AllServers) the preferred one, for this session.</summary>
        public void SetPreferredServer(IWWeldaVoServer server)
        {
            if (server != null && server != PreferredServer)
            {
                _preferredServer = server;
                PreferredServerChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler PreferredServerChanged;

        /// <summary>Forgets the servers; the next use reads them from the settings again.</summary>
        public void Clear()
        {
            lock (_lock)
            {
                _servers = null;
                _preferredServer = null;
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

        /// <summary>The server at this address (its Url or REST host, compared without case and trailing '/'); null when none.</summary>
        public IWWeldaVoServer GetServerByUrl(string url)
        {
            string wanted = url?.TrimEnd('/');
            foreach (IWWeldaVoServer server in AllServers)
            {
                if (string.Equals(server.Url?.TrimEnd('/'), wanted, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(server.RestHostUrl?.TrimEnd('/'), wanted, StringComparison.OrdinalIgnoreCase))
                {
                    return server;
                }
            }
            return null;
        }

        /// <summary>The server with this display name or host name (compared without case); null when none.</summary>
        public IWWeldaVoServer GetServerByServerName(string serverName)
        {
            return string.IsNullOrEmpty(serverName) ? null : AllServers.ItemByID(serverName);
        }

        /// <summary>
        /// The servers (of those given, else of all) that have the library; ambiguous when more
        /// than one has it. A server's libraries are known once it is signed in.
        /// </summary>
        public IWWeldaVoServers GetServerByDatabase(string database, out bool isAmbiguous, IWWeldaVoServers servers = null)
        {
            var found = new WWeldaVoServers();
            foreach (IWWeldaVoServer server in servers ?? AllServers)
            {
                if (!string.IsNullOrEmpty(database) && server.DatabaseExists(database))
                {
                    found.Add(server);
                }
            }
            isAmbiguous = found.Count > 1;
            return found;
        }

        /// <summary>
        /// The server that has the library: the only one, else among several the one named (or,
        /// failing that, the first); null when no server has it.
        /// </summary>
        public IWWeldaVoServer GetBestMatchedServer(string database, string serverName, out bool isAmbiguous)
        {
            IWWeldaVoServers found = GetServerByDatabase(database, out isAmbiguous);
            if (found.Count == 0)
            {
                return null;
            }
            return GetServerByServerName(serverName) is IWWeldaVoServer named && named.DatabaseExists(database) ? named : found.Item(0);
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
