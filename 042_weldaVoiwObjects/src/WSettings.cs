using System;
using Microsoft.Win32;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The agent's settings (update check interval, …) and their changes: values under
    /// HKCU\Software\weldaVo\WorkAgent\Settings, watched while anyone listens to
    /// <see cref="OnSettingsChanged"/>.
    /// </summary>
    public static class WSettings
    {
        public const string Key = @"Software\weldaVo\WorkAgent\Settings";

        private static readonly object _lock = new object();
        private static RegistryMonitor _monitor;
        private static EventHandler _changed;

        /// <summary>Seconds between the background update checks (default 900).</summary>
        public static int AutoUpdateCheckInterval => Read(nameof(AutoUpdateCheckInterval), 900);

        /// <summary>Milliseconds between two downloads of a server's configuration (default ten minutes).</summary>
        public static int DownloadConfigsInterval => Read(nameof(DownloadConfigsInterval), 600000);

        /// <summary>Milliseconds between two downloads of a server's cache files (default one day).</summary>
        public static int CacheFilesDownloadInterval => Read(nameof(CacheFilesDownloadInterval), 86400000);

        /// <summary>Raised when a value under the settings key changes.</summary>
        public static event EventHandler OnSettingsChanged
        {
            add
            {
                lock (_lock)
                {
                    _changed += value;
                    if (_monitor == null)
                    {
                        _monitor = new RegistryMonitor(RegistryHive.CurrentUser, Key);
                        _monitor.RegChanged += (sender, e) => _changed?.Invoke(null, EventArgs.Empty);
                        _monitor.Start();
                    }
                }
            }
            remove
            {
                lock (_lock)
                {
                    _changed -= value;
                }
            }
        }

        /// <summary>A positive DWORD value, else the default.</summary>
        internal static int Read(string name, int defaultValue)
        {
            int value = RegistryHandler.GetDWORDValue(Key, name, defaultValue);
            return value > 0 ? value : defaultValue;
        }
    }
}
