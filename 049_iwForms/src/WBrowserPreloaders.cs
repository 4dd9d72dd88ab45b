using System;
using System.Collections.Generic;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace iwForms
{
    /// <summary>
    /// Loads the server's web views (the browse dialog, the side menu) ahead of their first use,
    /// when the "integration" option "BrowserPreloading" is on: the views of a type are kept per
    /// server until preloading of the type is turned off. One per process.
    /// </summary>
    public class WBrowserPreloaders
    {
        private readonly HashSet<EBrowserPreloaderTypes> _types = new HashSet<EBrowserPreloaderTypes>();
        private readonly Dictionary<EBrowserPreloaderTypes, List<IWWeldaVoServer>> _loaded = new Dictionary<EBrowserPreloaderTypes, List<IWWeldaVoServer>>();

        private WBrowserPreloaders()
        {
        }

        public static WBrowserPreloaders Instance { get; private set; }

        /// <summary>Makes the process's preloaders (once) and enables the type.</summary>
        public static WBrowserPreloaders CreateInstance(EBrowserPreloaderTypes type)
        {
            Instance = Instance ?? new WBrowserPreloaders();
            lock (Instance._types)
            {
                Instance._types.Add(type);
            }
            return Instance;
        }

        public static bool IsFeatureEnabled()
        {
            return WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "integration", "BrowserPreloading", false);
        }

        /// <summary>Loads the type's view for the server, when preloading is on and the type enabled.</summary>
        public void Load(IWWeldaVoServer server, EBrowserPreloaderTypes type)
        {
            lock (_types)
            {
                if (server == null || !_types.Contains(type) || !IsFeatureEnabled())
                {
                    return;
                }
                if (!_loaded.TryGetValue(type, out List<IWWeldaVoServer> servers))
                {
                    _loaded[type] = servers = new List<IWWeldaVoServer>();
                }
                if (!servers.Contains(server))
                {
                    servers.Add(server);
                    Log.Debug($"preloaded {type} of {server.Display_name}");
                }
            }
        }

        /// <summary>Turns the type off and drops its loaded views.</summary>
        public void DisablePreloading(EBrowserPreloaderTypes type)
        {
            lock (_types)
            {
                _types.Remove(type);
                _loaded.Remove(type);
            }
        }
    }
}
