/*
 * Watches the configuration folder and all its subfolders for changed, created or deleted files,
 * and raises OnOptionsFileChanged only for paths within the integration configuration folder; the
 * event carries no path.
 */
using System;
using System.IO;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Watches the downloaded options files (the Office integration configuration under the
    /// configuration folder) and tells when one changes.
    /// </summary>
    public class WOptionsFileWatcher : IDisposable
    {
        private readonly FileSystemWatcher _watcher;

        public WOptionsFileWatcher()
        {
            // Created first because FileSystemWatcher throws for a folder that does not exist.
            Directory.CreateDirectory(WConfigFileDownload.ConfigFolder);
            _watcher = new FileSystemWatcher(WConfigFileDownload.ConfigFolder) { IncludeSubdirectories = true };
            _watcher.Changed += Changed;
            _watcher.Created += Changed;
            _watcher.Deleted += Changed;
            _watcher.EnableRaisingEvents = true;
        }

        public event EventHandler OnOptionsFileChanged;

        private void Changed(object sender, FileSystemEventArgs e)
        {
            // Matches the folder name anywhere in the full path, ignoring case; renames are not
            // subscribed, so a rename alone raises nothing.
            if (e.FullPath.IndexOf(WOfficeIntegrationConfigDownload.FolderName, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OnOptionsFileChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose() => _watcher.Dispose();
    }
}
