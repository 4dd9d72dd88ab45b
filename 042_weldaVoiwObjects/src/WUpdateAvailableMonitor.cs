using System;
using System.IO;
using System.Linq;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Watches the update information the agent keeps (AutoUpdate\updateinfo.json under the
    /// local application data) and tells when the products of the selected channel were updated:
    /// the event carries the link to the release notes of the updated product.
    /// </summary>
    public class WUpdateAvailableMonitor : IDisposable
    {
        private static readonly Lazy<WUpdateAvailableMonitor> _instance = new Lazy<WUpdateAvailableMonitor>(() => new WUpdateAvailableMonitor());
        private FileSystemWatcher _watcher;

        public static WUpdateAvailableMonitor Instance => _instance.Value;

        /// <summary>The file watched; settable for another location.</summary>
        public string UpdateInfoFile { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "weldaVo", "Work", "AutoUpdate", "updateinfo.json");

        /// <summary>Raised with the release-notes link when an update was installed.</summary>
        public event EventHandler<string> UpdateAvailableChanged;

        public void Start()
        {
            if (_watcher != null)
            {
                return;
            }
            string folder = Path.GetDirectoryName(UpdateInfoFile);
            Directory.CreateDirectory(folder);
            _watcher = new FileSystemWatcher(folder, Path.GetFileName(UpdateInfoFile));
            _watcher.Changed += (sender, e) => Check();
            _watcher.Created += (sender, e) => Check();
            _watcher.EnableRaisingEvents = true;
            Check();
        }

        /// <summary>Reads the file; an updated product of the selected channel raises the event.</summary>
        public void Check()
        {
            try
            {
                if (!File.Exists(UpdateInfoFile))
                {
                    return;
                }
                var data = WJsonConvert.FromJsonString<WIPCUpdateAvailableData>(File.ReadAllText(UpdateInfoFile));
                WIPCUpdateChannels channels = data?.UpdateChannels;
                WIPCUpdateChannel channel = channels?.Channels?.FirstOrDefault(c => string.Equals(c.ID, channels.SelectedChannel, StringComparison.OrdinalIgnoreCase));
                WIPCUpdatedProductDetail product = channel?.Products?.FirstOrDefault(p => p.Installed && p.Updated);
                if (product != null)
                {
                    UpdateAvailableChanged?.Invoke(this, HelpLinkBuilder.GetReleaseNotesLink(product.Version));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is Newtonsoft.Json.JsonException)
            {
                Log.Warn($"update information unreadable: {ex.Message}");
            }
        }

        public void Dispose()
        {
            _watcher?.Dispose();
            _watcher = null;
        }
    }
}
