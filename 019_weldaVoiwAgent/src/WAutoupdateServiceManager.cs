/*
 * Serves update requests that arrive on a named IPC pipe and reports progress to the window
 * through InvokeDisplayMessage. Server_ReceivedMessage routes each request; checks and installs
 * run on a worker task through Run, which cancels the previous operation using the shared _cancel
 * source guarded by _sync. Fetch downloads updateinfo.json, marks each product as installed or up
 * to date from the registry, picks the channel and the auto-download choice, and writes the update
 * information file. Install compares one Fetch before and one after running the installers to mark
 * what changed. Start starts the pipe server, and Stop cancels the running operation before
 * stopping it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// The update service on the autoupdate pipe. It takes the agent's requests (check_update,
    /// install_update, cancel_downloading, cancel_checking, settings_changed, ack; sent by
    /// WUpdaterRxCmd links) and the agent's own "check failed" message, and answers with update
    /// messages for the window. The update server is a folder of files: updateinfo.json (the
    /// channels and their products' versions and installers) and the installers, at the
    /// UpdateUrl setting (HKCU\Software\weldaVo\WorkAgent\AutoUpdate), else at updates/ on the
    /// preferred server. A product is installed when its Uninstall key exists (HKLM), and up to
    /// date when its DisplayVersion is at least the offered version.
    /// </summary>
    public class WAutoupdateServiceManager : WServiceManager
    {
        public const string PipeName = "weldaVo Work autoupdate service pipe";
        /// <summary>
        /// Path under HKLM; InstalledVersion appends each product ID as a subkey name.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>Runs an installer silently and gives its exit code (3010: restart the machine).</summary>
        public static Func<string, int> RunInstaller { get; set; } = path =>
        {
            // Every installer gets the "/s" argument; with UseShellExecute false the file is
            // started directly as a process, and assigning another delegate changes how Install
            // runs installers.
            using (Process process = Process.Start(new ProcessStartInfo(path, "/s") { UseShellExecute = false }))
            {
                // Blocks the worker thread until the installer exits, so Install runs installers
                // one after another.
                process.WaitForExit();
                return process.ExitCode;
            }
        };

        /// <summary>
        /// Guards cancelling and replacing _cancel in Run and when a cancel request arrives.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Source of the running operation's token; Run replaces it for each new operation.
        /// </summary>
        private CancellationTokenSource _cancel = new CancellationTokenSource();

        private WIPCServer Server { get; set; }

        public WAutoupdateServiceManager()
        {
            Name = "autoupdate service manager";
            Server = new WIPCServer(PipeName);
            Server.ReceivedMessage += Server_ReceivedMessage;
        }

        /// <summary>
        /// Folder of the update information file, which is also where installers are downloaded.
        /// </summary>
        public static string Folder => Path.GetDirectoryName(WBeamerWhatIsNew.UpdateInfoFile);

        public static string UpdateUrl
        {
            get
            {
                // An explicit UpdateUrl setting takes precedence over the preferred server.
                string url = RegistryHandler.GetStringValue(WOptionsSettings.AutoUpdate.Key, "UpdateUrl");
                if (string.IsNullOrEmpty(url))
                {
                    string server = WServerMgr.Instance.PreferredServer?.Url;
                    // Trailing slashes on the server URL are trimmed before "/updates/" is
                    // appended, so no double slash appears.
                    url = server == null ? null : server.TrimEnd('/') + "/updates/";
                }
                // Exactly one trailing slash is ensured, so "updateinfo.json" can be appended and
                // relative installer paths resolve inside this folder; null means no server is
                // known.
                return url == null ? null : url.TrimEnd('/') + "/";
            }
        }

        public override bool Start()
        {
            // A second Start on a running server does not start it again.
            if (!Running)
            {
                Running = Server.Start();
            }
            return Running;
        }

        public override bool Stop()
        {
            if (Running)
            {
                // Cancels the running check or install first; Running stays true if the server
                // fails to stop.
                _cancel.Cancel();
                Running = !Server.Stop();
            }
            return !Running;
        }

        protected void Server_ReceivedMessage(WIPCMessageBase message)
        {
            // The agent's check result is forwarded to the window as UPDATECHECKED, and missing
            // Data is read as false.
            if (message is WIPCUpdateChecked checkedMessage)
            {
                InvokeDisplayMessage(new WUpdateCheckedEventArgs { ActivityType = WIPCActivityType.UPDATECHECKED, Result = checkedMessage.Data?.Result ?? false });
                return;
            }
            if (!(message is WIPCUpdaterRequest request))
            {
                Log.Error($"received un-supported message: {message.TypeFullName}");
                return;
            }
            // Requests without parameters get an empty dictionary; a missing update_channel leaves
            // channel null, so Fetch falls back to the user's stored channel.
            Dictionary<string, string> values = request.Parameters ?? new Dictionary<string, string>();
            values.TryGetValue("update_channel", out string channel);
            switch (request.Message)
            {
                case "check_update":
                case "check_update_interval":
                // A settings change starts a fresh check, so the window receives data for the
                // channel named in the request.
                case "settings_changed":
                    Run(token => Check(channel, token));
                    break;
                case "install_update":
                    Run(token => Install(channel, token));
                    break;
                case "cancel_downloading":
                case "cancel_checking":
                    // Both cancel requests cancel the running operation, whether it is a check or
                    // an install.
                    lock (_sync)
                    {
                        _cancel.Cancel();
                    }
                    break;
                case "ack":
                    Log.Debug($"agent received {(values.TryGetValue("received_message", out string received) ? received : "a message")}");
                    break;
                default:
                    Log.Error($"unknown update request '{request.Message}'");
                    break;
            }
        }

        /// <summary>One operation at a time: a new one replaces (cancels) the running one.</summary>
        private void Run(Action<CancellationToken> operation)
        {
            // The old operation is cancelled before its replacement's source is made, so a newer
            // request supersedes it; the old operation notices only where it looks at its token.
            CancellationToken token;
            lock (_sync)
            {
                _cancel.Cancel();
                _cancel = new CancellationTokenSource();
                token = _cancel.Token;
            }
            // The operation runs on the thread pool, so the pipe handler returns at once and
            // results reach the window through InvokeDisplayMessage.
            Task.Run(() => operation(token));
        }

        /// <summary>Reads the offered updates, keeps them in the update information file and tells the window.</summary>
        public void Check(string channel, CancellationToken token)
        {
            WIPCUpdateAvailableData data;
            try
            {
                // Fetch also writes the update information file, even if this check is then
                // cancelled.
                data = Fetch(channel);
            }
            catch (Exception ex)
            {
                Log.Error("update check failed", ex);
                InvokeDisplayMessage(new WUpdateCheckedEventArgs { ActivityType = WIPCActivityType.UPDATECHECKED, Result = false, Error = ex.Message });
                return;
            }
            // A cancelled or superseded check reports nothing, so a newer operation's messages are
            // not followed by stale ones; fetch errors above are still reported.
            if (token.IsCancellationRequested)
            {
                return;
            }
            InvokeDisplayMessage(new WUpdateAvailableEventArgs { ActivityType = WIPCActivityType.UPDATEAVAILABLE, UpdateChannels = WUpdateChannels.Parse(data) });
        }

        /// <summary>Downloads the installers of the channel's products that are not up to date, runs them, and tells what changed.</summary>
        public void Install(string channel, CancellationToken token)
        {
            WIPCUpdateAvailableData before;
            var installers = new List<string>();
            try
            {
                // This snapshot records which products were installed and outdated, for comparison
                // with the snapshot taken after installing.
                before = Fetch(channel);
                InvokeDisplayMessage(new WUpdateEventArgs { ActivityType = WIPCActivityType.DOWNLOADINGUPDATE });
                // Fetch counts products that are not installed as up to date, so only installed,
                // outdated products are downloaded.
                foreach (WIPCUpdatedProductDetail product in Selected(before).Products.Where(p => !p.UpToDate))
                {
                    // Only the installer's file name is kept, so each download lands directly in
                    // Folder.
                    string path = Path.Combine(Folder, Path.GetFileName(product.Installer));
                    // Registering CancelAsync on the token lets a cancel request abort the
                    // download in progress; the registration ends with the using block.
                    using (var client = new WebClient())
                    using (token.Register(client.CancelAsync))
                    {
                        // The installer path resolves against UpdateUrl, whose trailing slash
                        // keeps its folder; Wait blocks and wraps any failure in an
                        // AggregateException.
                        client.DownloadFileTaskAsync(new Uri(new Uri(UpdateUrl), product.Installer), path).Wait();
                    }
                    // Installers are queued only once fully downloaded; any failure ends the
                    // install before any installer runs.
                    installers.Add(path);
                }
            }
            catch (Exception ex)
            {
                Log.Error("update download failed", ex);
                // After cancellation the error reads "cancelled"; otherwise the inner exception's
                // message unwraps the AggregateException thrown by Wait.
                InvokeDisplayMessage(new WUpdateDownloadedEventArgs { ActivityType = WIPCActivityType.UPDATEDOWNLOADED, Result = false, Error = token.IsCancellationRequested ? "cancelled" : (ex.InnerException ?? ex).Message });
                return;
            }
            InvokeDisplayMessage(new WUpdateDownloadedEventArgs { ActivityType = WIPCActivityType.UPDATEDOWNLOADED, Result = true });
            InvokeDisplayMessage(new WUpdateEventArgs { ActivityType = WIPCActivityType.INSTALLINGUPDATE });
            bool restart = false;
            foreach (string installer in installers)
            {
                // From here on the token is no longer checked, so a cancel request no longer stops
                // the installers.
                int code = RunInstaller(installer);
                Log.Info($"{installer} exited with {code}");
                // Any installer returning 3010 requests a machine restart, even if later
                // installers return 0.
                restart |= code == 3010;
                // Each installer overwrites the stored code, so the last installer's code remains,
                // with 3010 stored as 0: for example, codes 5 then 0 leave 0.
                WAgentOptions.Instance.InstallErrorCode = code == 3010 ? 0 : code;
            }
            // Fetching again reads the versions the installers left in the registry.
            WIPCUpdateAvailableData after = Fetch(channel);
            foreach (WIPCUpdatedProductDetail product in Selected(after).Products)
            {
                // Updated marks products that were installed and outdated before and are up to
                // date now.
                WIPCUpdatedProductDetail old = Selected(before).Products.FirstOrDefault(p => p.ID == product.ID);
                product.Updated = old != null && old.Installed && !old.UpToDate && product.UpToDate;
            }
            // Saves again because Fetch wrote the file before the Updated flags were set.
            Save(after);
            InvokeDisplayMessage(new WUpdateInstalledEventArgs { ActivityType = WIPCActivityType.UPDATEINSTALLED, RestartMachine = restart, UpdateChannels = WUpdateChannels.Parse(after) });
        }

        /// <summary>
        /// The server's update information with this machine's state: each product installed or
        /// not and up to date or not, the user's channel selected (when offered) and the user's
        /// auto-download choice; kept in the update information file.
        /// </summary>
        public static WIPCUpdateAvailableData Fetch(string channel)
        {
            // Throws when neither the setting nor a preferred server gives a URL; Check and
            // Install report this as a failure.
            string url = UpdateUrl ?? throw new InvalidOperationException("no update server");
            WIPCUpdateAvailableData data;
            using (var client = new WebClient())
            {
                data = JsonConvert.DeserializeObject<WIPCUpdateAvailableData>(client.DownloadString(url + "updateinfo.json"));
            }
            // Rejecting a missing or empty channel list lets later code use Channels[0] and search
            // Channels without null checks.
            if (data?.UpdateChannels?.Channels == null || data.UpdateChannels.Channels.Length == 0)
            {
                throw new InvalidDataException("no update channels at " + url);
            }
            foreach (WIPCUpdatedProductDetail product in data.UpdateChannels.Channels.SelectMany(c => c.Products ?? new WIPCUpdatedProductDetail[0]))
            {
                string installed = InstalledVersion(product.ID);
                product.Installed = installed != null;
                // A product is outdated only when it is installed and both versions parse with the
                // installed one lower: installed 2.1.0 against offered 2.2.0 is outdated, while an
                // empty DisplayVersion fails to parse and counts as up to date.
                product.UpToDate = installed == null || !Version.TryParse(installed, out Version have) || !Version.TryParse(product.Version, out Version offered) || have >= offered;
            }
            // A channel named in the request takes precedence over the user's stored choice.
            string wanted = string.IsNullOrEmpty(channel) ? WAgentOptions.Instance.UserSelectedUpdateChannel : channel;
            // IDs are compared case-insensitively, but the channel's own ID is stored, so the
            // exact comparison in Selected still finds it.
            if (data.UpdateChannels.Channels.Any(c => string.Equals(c.ID, wanted, StringComparison.OrdinalIgnoreCase)))
            {
                data.UpdateChannels.SelectedChannel = data.UpdateChannels.Channels.First(c => string.Equals(c.ID, wanted, StringComparison.OrdinalIgnoreCase)).ID;
            }
            else if (string.IsNullOrEmpty(data.UpdateChannels.SelectedChannel))
            {
                // With no match and no selection from the server, the first channel is chosen.
                data.UpdateChannels.SelectedChannel = data.UpdateChannels.Channels[0].ID;
            }
            // A local configuration choice, when present, overrides the server's auto-download
            // value.
            WUpdateManager.SelectLocalConfiguration(out bool? autoDownload);
            data.UpdateChannels.AutoDownload = autoDownload ?? data.UpdateChannels.AutoDownload;
            // Every successful fetch overwrites the update information file.
            Save(data);
            return data;
        }

        private static void Save(WIPCUpdateAvailableData data)
        {
            // Creates the folder if it is missing, so the first save on a machine succeeds.
            Directory.CreateDirectory(Folder);
            File.WriteAllText(WBeamerWhatIsNew.UpdateInfoFile, JsonConvert.SerializeObject(data, Formatting.Indented));
        }

        private static WIPCUpdateChannel Selected(WIPCUpdateAvailableData data)
        {
            // Exact, case-sensitive match on the ID stored by Fetch; First throws if no channel
            // has that ID.
            return data.UpdateChannels.Channels.First(c => c.ID == data.UpdateChannels.SelectedChannel);
        }

        /// <summary>The DisplayVersion of the product's Uninstall key; null when it is not installed.</summary>
        public static string InstalledVersion(string productId)
        {
            if (string.IsNullOrEmpty(productId))
            {
                return null;
            }
            // No key means not installed (null); a key without a string DisplayVersion gives an
            // empty string, which Fetch treats as installed and up to date.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey + "\\" + productId))
            {
                return key == null ? null : key.GetValue("DisplayVersion") as string ?? string.Empty;
            }
        }

        private bool disposedValue;
        protected override void Dispose(bool disposing)
        {
            // The pipe server and the current cancellation source are disposed once; the base
            // cleanup runs on every call.
            if (!disposedValue && disposing)
            {
                Server.Dispose();
                _cancel.Dispose();
                disposedValue = true;
            }
            base.Dispose(disposing);
        }
    }
}
