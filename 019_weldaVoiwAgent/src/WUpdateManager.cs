/*
 * Runs the agent's side of the auto-update workflow. It sends commands to the update service as
 * iwl: strings through VelveMexProcess.Start: check, install, cancel, settings changed and
 * acknowledgements. Results come back through the On* handlers, which drive the view's progress,
 * availability and pages. InProgressOperation holds the current operation, and
 * LastUpdateCheckingReason records why a check began, so OnUpdateAvailable can open the page the
 * user asked for. Each check starts a watchdog that waits on _checkUpdateHandle and reports a
 * failed check if nothing signals it in time. Update channels live in WAgentOptions.Instance, and
 * the auto-download choice is mirrored in the current user's registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using weldaVo.Utilities;
using weldaVo.Common.Properties;
using IWTaskHelper = weldaVo.Utilities.VelveMexTask;
using ThreadHelper = weldaVo.Utilities.VelveMexThread;
using RegistryHelper = weldaVo.Utilities.RegistryHandler;

namespace weldaVo.iwAgent
{
    public class WUpdateManager : IWUpdateManager, IDisposable
    {
        /// <summary>
        /// Base command strings. Each ends in a message name after "param=message:", and some
        /// callers append ",key:value" suffixes built from the format strings below before sending.
        /// </summary>
        private const string IWL_CHECK_UPDATE =
            "iwl:dms=dummy&lib=dummy&num=1&ver=1&verb=WUpdaterRxCmd&param=message:check_update";

        private const string IWL_INSTALL_UPDATE =
            "iwl:dms=dummy&lib=dummy&num=1&ver=1&verb=WUpdaterRxCmd&param=message:install_update";

        private const string IWL_CANCEL_UPDATE_DOWNLOADING =
            "iwl:dms=dummy&lib=dummy&num=1&ver=1&verb=WUpdaterRxCmd&param=message:cancel_downloading";

        private const string IWL_CANCEL_UPDATE_CHECKING =
            "iwl:dms=dummy&lib=dummy&num=1&ver=1&verb=WUpdaterRxCmd&param=message:cancel_checking";

        private const string IWL_SETTINGS_CHANGED =
            "iwl:dms=dummy&lib=dummy&num=1&ver=1&verb=WUpdaterRxCmd&param=message:settings_changed";

        private const string IWL_ACK =
            "iwl:dms=dummy&lib=dummy&num=1&ver=1&verb=WUpdaterRxCmd&param=message:ack";

        /// <summary>
        /// Suffix for the selected channel ID. For example, ID "beta" gives ",update_channel:beta".
        /// </summary>
        private const string UPDATE_CHANNEL = ",update_channel:{0}";

        /// <summary>
        /// Formatted with a bool, so string.Format yields ",auto_download:True" or
        /// ",auto_download:False".
        /// </summary>
        private const string AUTO_DOWNLOAD = ",auto_download:{0}";

        /// <summary>
        /// Names the message being acknowledged. With MESSAGE_UPDATE_AVILABLE it becomes
        /// ",received_message:update_available".
        /// </summary>
        private const string RECEIVED_MESSAGE = ",received_message:{0}";

        private const string MESSAGE_UPDATE_AVILABLE = "update_available";

        /// <summary>
        /// Matched as a case-insensitive prefix of product IDs, so any product ID that starts with
        /// this text counts as the desktop product having been updated.
        /// </summary>
        private const string WDW_PRODUCT_ID = "weldaVo Work Desktop for Windows";

        /// <summary>
        /// Per-user key (under HKCU) where the auto-download flag is written and read back.
        /// </summary>
        private const string AUTO_UPDATE_SETTINGS_LOCATION = @"SOFTWARE\weldaVo\WorkAgent\AutoUpdate";

        /// <summary>
        /// Machine-level key (under HKLM) read only by SyncAutoDownloadUpdateFlag to seed the
        /// per-user flag.
        /// </summary>
        private const string AUTO_UPDATE_SETTINGS_AGENT_SERVICES_LOCATION = @"Software\weldaVo\AgentServices\AutoUpdate";

        private const string LOCAL_AUTO_DOWNLOAD_PROPERTY = "Auto Download Update";

        /// <summary>
        /// Fallback value name, read only when the machine key has no "Auto Download Update" value.
        /// </summary>
        private const string DEFAULT_AUTO_DOWNLOAD_AND_INSTAll = @"Default Auto Download and Install";

        /// <summary>
        /// The single operation currently in flight. Moving away from CheckingUpdate through
        /// SetInProgressOperation also releases the check watchdog.
        /// </summary>
        public enum EInProgressOperation
        {
            None,
            DownloadingUpdate,
            CheckingUpdate,
            InstallingUpdate
        }

        /// <summary>
        /// Why the last check started. The Blank* values mean a page was requested while no channel
        /// data was loaded, so OnUpdateAvailable opens that page once the reply arrives.
        /// </summary>
        public enum EReasonToCheckUpdate
        {
            Unknown,
            General,
            BlankAboutUpdate,
            BlankUpdateSettings,
            BlankWhatIsNew
        }

        /// <summary>
        /// Created lazily by ShouldHideAutoUpdateMenu on its first call, and disposed in Dispose.
        /// </summary>
        iwObjects.WOptionsFileWatcher oOptionsFileWatcher;
        /// <summary>
        /// Factory used to obtain instances, since the constructor is protected. It is assignable,
        /// so another factory can be installed in place of the default.
        /// </summary>
        public static Func<IWViewManager, IWUpdateManager> CreateInstance { get; set; } = v => new WUpdateManager(v);

        /// <summary>
        /// Milliseconds the check watchdog waits for a reply before reporting a failed check.
        /// </summary>
        protected int NoResponseInterval { get; set; }

        /// <summary>
        /// Milliseconds SilentCheckUpdates waits before deciding whether to send a check request.
        /// </summary>
        protected int DelayInterval { get; set; }

        /// <summary>
        /// Value of the hide-menu option as of the last ShouldHideAutoUpdateMenu call. The
        /// options-file handler compares against it to detect a change.
        /// </summary>
        private bool HideAutoUpdateMenu { get; set; }
        protected EReasonToCheckUpdate LastUpdateCheckingReason { get; set; }

        private IWViewManager View { get; set; }

        protected EInProgressOperation InProgressOperation { get; set; }

        public bool IsUpdateAvailable { get; set; }

        /// <summary>
        /// Requires a view, starts with no operation and no reason, and reads both intervals.
        /// SyncAutoDownloadUpdateFlag runs last, so a machine-level auto-download value overwrites
        /// the user's stored flag at each construction.
        /// </summary>
        protected WUpdateManager(IWViewManager v)
        {
            View = v ?? throw new ArgumentNullException("v", "null IViewAgentForm object");
            IsUpdateAvailable = false;
            InProgressOperation = EInProgressOperation.None;
            LastUpdateCheckingReason = EReasonToCheckUpdate.Unknown;
            _checkUpdateHandle = new AutoResetEvent(false);
            NoResponseInterval = iwObjects.WAgentServiceIntervals.GetValue(iwObjects.WAgentServiceIntervalType.Response);
            DelayInterval = iwObjects.WAgentServiceIntervals.GetValue(iwObjects.WAgentServiceIntervalType.Delay);
            SyncAutoDownloadUpdateFlag();
        }

        public void OnUpdateAvailable(WUpdateAvailableEventArgs e)
        {
            Log.TraceEnter();
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            // Both checks throw ArgumentNullException with "e" as the parameter name, even when e
            // itself is present but its channel data is empty.
            if (e.UpdateChannels?.Channels == null || !e.UpdateChannels.Channels.Any())
            {
                throw new ArgumentNullException("e", "empty update channel list in update available message");
            }
            if (string.IsNullOrEmpty(e.UpdateChannels.SelectedChannelID))
            {
                throw new ArgumentNullException("e", "empty selected channel in update available message");
            }
            // Captured before the state is reset below, because afterwards IsCheckingUpdate and
            // IsDownloadingUpdate would both be false. It decides whether the view's progress is
            // stopped.
            bool isCheckingUpdate = IsCheckingUpdate || IsDownloadingUpdate;
            bool wasUpdateAvailable = IsUpdateAvailable;
            // Leaving CheckingUpdate here signals _checkUpdateHandle, so the pending watchdog does
            // not report a failure.
            SetInProgressOperation(EInProgressOperation.None);
            SendAckMessage(MESSAGE_UPDATE_AVILABLE);
            // When the channel data differs from what is stored, it is replaced and
            // wasUpdateAvailable is forced false, so the view treats any update as newly available
            // rather than one it has already shown.
            if (!e.UpdateChannels.IsIdentical(WAgentOptions.Instance.UpdateChannels))
            {
                RefreshUpdateChannels(e.UpdateChannels);
                wasUpdateAvailable = false;
            }
            else
            {
                Log.Debug("there is no change in update channels since last check");
            }
            // Availability is always taken from the stored selected channel, which at this point
            // matches the incoming data.
            IsUpdateAvailable = WAgentOptions.Instance.UpdateChannels.SelectedChannel.IsUpdateAvailable;
            if (isCheckingUpdate)
            {
                View.StopProgress();
            }
            Log.Debug(string.Format("LastUpdateCheckingReason: {0}", LastUpdateCheckingReason));
            // For the Blank* reasons the user asked for a page. If an update exists, the
            // availability notice takes priority; otherwise the requested page is opened. Any
            // other reason just reports availability.
            switch (LastUpdateCheckingReason)
            {
                case EReasonToCheckUpdate.BlankAboutUpdate:
                    if (IsUpdateAvailable)
                    {
                        View.OnUpdateAvailable(isCheckingUpdate, wasUpdateAvailable, IsUpdateAvailable);
                    }
                    else
                    {
                        View.ShowAboutUpdate();
                    }
                    break;
                case EReasonToCheckUpdate.BlankUpdateSettings:
                    if (IsUpdateAvailable)
                    {
                        View.OnUpdateAvailable(isCheckingUpdate, wasUpdateAvailable, IsUpdateAvailable);
                    }
                    else
                    {
                        View.ShowUpdateSettings();
                    }
                    break;
                case EReasonToCheckUpdate.BlankWhatIsNew:
                    if (IsUpdateAvailable)
                    {
                        View.OnUpdateAvailable(isCheckingUpdate, wasUpdateAvailable, IsUpdateAvailable);
                    }
                    else
                    {
                        ShowWhatIsNew();
                    }
                    break;
                default:
                    View.OnUpdateAvailable(isCheckingUpdate, wasUpdateAvailable, IsUpdateAvailable);
                    break;
            }
            // Cleared so a later unsolicited update_available message does not reopen a page.
            LastUpdateCheckingReason = EReasonToCheckUpdate.Unknown;
            // When the countdown on the selected channel is overdue, the install is forced on a
            // background task after a 3000 ms pause. The countdown is reset only if InstallUpdate
            // returns, and failures are only logged.
            if (IsUpdateAvailable && WUpdateCountDown.IsUpdateCountdownOverdue(WAgentOptions.Instance.UpdateChannels.SelectedChannel))
            {
                IWTaskHelper.Run_Async(() =>
                {
                    try
                    {
                        ThreadHelper.Sleep(3000);
                        Log.Info("update is overdue, force to update");
                        InstallUpdate();
                        WUpdateCountDown.Reset();
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("forced update failed", ex);
                    }
                });
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Every state change goes through here. Leaving CheckingUpdate for any other state sets
        /// _checkUpdateHandle, so the watchdog started by OnCheckingUpdate wakes with success and
        /// does nothing.
        /// </summary>
        private void SetInProgressOperation(EInProgressOperation op)
        {
            if (InProgressOperation == EInProgressOperation.CheckingUpdate && op != EInProgressOperation.CheckingUpdate)
            {
                _checkUpdateHandle.Set();
            }
            InProgressOperation = op;
        }

        private void ResetInProgressOperation()
        {
            SetInProgressOperation(EInProgressOperation.None);
        }

        /// <summary>
        /// Appends the acknowledged message name to IWL_ACK and sends it. A failure is published to
        /// the cloud log and does not stop the caller.
        /// </summary>
        private static void SendAckMessage(string msgName)
        {
            Log.TraceEnter();
            try
            {
                var ackMsg = string.Format(RECEIVED_MESSAGE, msgName);
                VelveMexProcess.Start(IWL_ACK + ackMsg);
                Log.Debug("sent ack message");
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Error, ex, "SendAckMessage");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Stores the channels first and then pushes the stored object to the view, so the view and
        /// the options always refer to the same instance.
        /// </summary>
        private void RefreshUpdateChannels(WUpdateChannels updateChannels)
        {
            Log.TraceEnter();
            // set under Option
            WAgentOptions.Instance.UpdateChannels = updateChannels;

            // UI update
            View.SetUpdateChannels(WAgentOptions.Instance.UpdateChannels);
            Log.TraceExit();
        }

        /// <summary>
        /// Only a failed download is handled: the state returns to None and the view shows the
        /// error. A successful result changes nothing here.
        /// </summary>
        public void OnUpdateDownloaded(WUpdateDownloadedEventArgs e)
        {
            Log.TraceEnter();
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (!e.Result)
            {
                ResetInProgressOperation();
                View.OnUpdateDownloadFailed(e.Error);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Only a failed check is handled. The watchdog in OnCheckingUpdate sends this same failed
        /// result when no reply arrives in time.
        /// </summary>
        public void OnUpdateChecked(WUpdateCheckedEventArgs e)
        {
            Log.TraceEnter();
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (!e.Result)
            {
                ResetInProgressOperation();
                View.OnUpdateCheckFailed();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// The checks below throw before any state changes, so bad input leaves the operation state
        /// and the stored channels as they were.
        /// </summary>
        public void OnUpdateInstalled(WUpdateInstalledEventArgs e)
        {
            Log.TraceEnter();
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (e.UpdateChannels?.Channels == null || !e.UpdateChannels.Channels.Any())
            {
                throw new ArgumentException("empty update channel list in update installed message", "e");
            }
            if (string.IsNullOrEmpty(e.UpdateChannels.SelectedChannelID))
            {
                throw new ArgumentException("empty selected channel in update installed message", "e");
            }
            // The selected channel is looked up by case-insensitive ID in the incoming list, not
            // in the stored channels.
            var selectedChannel = e.UpdateChannels.Channels.FirstOrDefault(s => s.ID.Equals(e.UpdateChannels.SelectedChannelID, StringComparison.OrdinalIgnoreCase));
            if (selectedChannel == null)
            {
                throw new ArgumentException("missing selected channel in update channel list", "e");
            }
            var isWdwUpdated = selectedChannel.Products.FirstOrDefault(s => s.Updated && s.ID.StartsWith(WDW_PRODUCT_ID, StringComparison.OrdinalIgnoreCase)) != null;
            // When the desktop product was updated, the what-is-new URI is fetched first. If it is
            // null, OperationCanceledException is thrown before ResetInProgressOperation and
            // RefreshUpdateChannels run, leaving both untouched.
            if (isWdwUpdated)
            {
                var whatIsNewUri = iwObjects.WBeamerWhatIsNew.Fetch();
                Log.Debug("persist what-is-new and last-install-time");
                if (whatIsNewUri == null)
                {
                    throw new OperationCanceledException("cannot fetch what-is-new url");
                }
                iwObjects.WOptionsSettings.Installer.WhatIsNew = whatIsNewUri;
                iwObjects.WOptionsSettings.Installer.LastInstallTime = DateTime.Now;
            }
            ResetInProgressOperation();
            RefreshUpdateChannels(e.UpdateChannels);
            IsUpdateAvailable = WAgentOptions.Instance.UpdateChannels.SelectedChannel.IsUpdateAvailable;
            // Opens what-is-new when any product in the selected channel was updated, not only the
            // desktop product.
            if (selectedChannel.Products.FirstOrDefault(s => s.Updated) != null)
            {
                ShowWhatIsNew();
            }
            // The view gets a separate notification when the desktop product itself was updated.
            if (isWdwUpdated)
            {
                View.OnWdwUpdateInstalled(e, IsUpdateAvailable);
            }
            else
            {
                View.OnUpdateInstalled(e, IsUpdateAvailable);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Follows the same validation and what-is-new persistence as OnUpdateInstalled. The stored
        /// channels are always refreshed, but IsUpdateAvailable is not recomputed here.
        /// </summary>
        public void OnUnattendedUpdateInstalled(WUnattendedUpdateInstalledEventArgs e)
        {
            Log.TraceEnter();
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (e.UpdateChannels?.Channels == null || !e.UpdateChannels.Channels.Any())
            {
                throw new ArgumentException("empty update channel list in unattended update installed message", "e");
            }
            if (string.IsNullOrEmpty(e.UpdateChannels.SelectedChannelID))
            {
                throw new ArgumentException("missing selected channel ID in unattended update installed message", "e");
            }
            var selectedChannel = e.UpdateChannels.Channels.FirstOrDefault(s => s.ID.Equals(e.UpdateChannels.SelectedChannelID, StringComparison.OrdinalIgnoreCase));
            if (selectedChannel == null)
            {
                throw new ArgumentException("missing selected channel in update channel list", "e");
            }
            bool isWdwUpdated = selectedChannel.Products.FirstOrDefault(s => s.Updated && s.ID.StartsWith(WDW_PRODUCT_ID, StringComparison.OrdinalIgnoreCase)) != null;
            if (isWdwUpdated)
            {
                var whatIsNewUri = iwObjects.WBeamerWhatIsNew.Fetch();
                Log.Debug("persist what-is-new and last-install-time");
                if (whatIsNewUri == null)
                {
                    throw new OperationCanceledException("cannot fetch what-is-new url");
                }
                iwObjects.WOptionsSettings.Installer.WhatIsNew = whatIsNewUri;
                iwObjects.WOptionsSettings.Installer.LastInstallTime = DateTime.Now;
            }
            RefreshUpdateChannels(e.UpdateChannels);
            // The UI is involved only if an operation was in progress or the user asked for the
            // install. Otherwise the install stays silent apart from the channel refresh.
            if (InProgressOperation != EInProgressOperation.None || e.UserRequested)
            {
                ResetInProgressOperation();
                if (selectedChannel.Products.FirstOrDefault(s => s.Updated) != null)
                {
                    ShowWhatIsNew();
                }
                View.OnUnattendedUpdateInstalled(e, isWdwUpdated);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sends the install command for the stored selected channel; without a selected channel ID
        /// it throws, and the exception is published. All exceptions are caught and published, so
        /// callers never see a failure.
        /// </summary>
        public void InstallUpdate()
        {
            Log.TraceEnter();
            try
            {
                if (string.IsNullOrEmpty(WAgentOptions.Instance.UpdateChannels?.SelectedChannelID))
                {
                    throw new MissingFieldException("null selected channel");
                }

                string updateChannelInfo = string.Format(UPDATE_CHANNEL, WAgentOptions.Instance.UpdateChannels.SelectedChannelID);

                VelveMexProcess.Start(IWL_INSTALL_UPDATE + updateChannelInfo);
                Log.Debug(string.Format("sent install update message, channel: {0}", updateChannelInfo));
                // Without auto-download the service must still download the update, so the state
                // moves to DownloadingUpdate. The view is told which case applies.
                if (!WAgentOptions.Instance.UpdateChannels.AutoDownload)
                {
                    OnDownloadingUpdate();
                }

                View.InstallUpdate(WAgentOptions.Instance.UpdateChannels.AutoDownload);
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Error, ex, "InstallUpdate");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Failures to launch the page are published to the cloud log and not rethrown.
        /// </summary>
        public void ShowWhatIsNew()
        {
            try
            {
                iwObjects.WBeamerWhatIsNew.Launch();
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Error, ex, "ShowWhatIsNew");
            }
        }

        public void CheckUpdates() { CheckUpdates(EReasonToCheckUpdate.General); }

        /// <summary>
        /// The request is sent before the checking state is entered. If sending throws,
        /// OnCheckingUpdate never runs, so no progress is shown and no watchdog starts.
        /// </summary>
        private void CheckUpdates(EReasonToCheckUpdate reason)
        {
            Log.TraceEnter();
            try
            {
                VelveMexProcess.Start(IWL_CHECK_UPDATE);
                Log.Debug("sent check update request");
                OnCheckingUpdate(reason);
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Error, ex, "CheckUpdates");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Throws if no channels are loaded or the description matches none. Changing the channel
        /// clears availability, updates the view and sends the new settings to the service.
        /// </summary>
        public void OnUpdateChannelSelectionChanged(string channelDescription)
        {
            Log.TraceEnter();
            if (WAgentOptions.Instance.UpdateChannels == null)
            {
                throw new MissingFieldException("UpdateChannels");
            }
            var selectedChannel = WAgentOptions.Instance.UpdateChannels.GetChannelByDescription(channelDescription);
            if (selectedChannel == null)
            {
                throw new ArgumentOutOfRangeException(string.Format("channel not found - {0}", channelDescription));
            }
            var prevUpdateAvailabe = IsUpdateAvailable;
            if (selectedChannel.ID != WAgentOptions.Instance.UpdateChannels.SelectedChannelID)
            {
                WAgentOptions.Instance.UpdateChannels.SelectedChannelID = selectedChannel.ID;
                IsUpdateAvailable = false;
                View.SetUpdateChannels(WAgentOptions.Instance.UpdateChannels);
                OnUpdateSettingsChanged();
            }
            // The view is notified only when availability actually flipped. Choosing the
            // already-selected channel leaves it unchanged.
            if (prevUpdateAvailabe != IsUpdateAvailable)
            {
                View.OnUpdateAvailableChanged(IsUpdateAvailable);
            }
            // This enters the checking state and starts the watchdog, but sends no check_update
            // request itself. A reply must arrive within NoResponseInterval or a failed check is
            // reported.
            OnCheckingUpdate(EReasonToCheckUpdate.General);
            Log.TraceExit();
        }

        /// <summary>
        /// Ignored when no channels are loaded or the value is unchanged. Otherwise the new value
        /// is stored, written to HKCU and sent to the service, in that order.
        /// </summary>
        public void OnAutoDownloadOptionChanged(bool value)
        {
            Log.TraceEnter();
            if (WAgentOptions.Instance.UpdateChannels != null && value != WAgentOptions.Instance.UpdateChannels.AutoDownload)
            {
                WAgentOptions.Instance.UpdateChannels.AutoDownload = value;
                UpdateLocalConfiguration(value);
                OnUpdateSettingsChanged();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Writes 1 for true and 0 for false to the per-user key. Errors are logged with the full
        /// HKCU path and not rethrown.
        /// </summary>
        private static void UpdateLocalConfiguration(bool autoDownload)
        {
            uint configValue = autoDownload ? 1u : 0u;

            var property = LOCAL_AUTO_DOWNLOAD_PROPERTY;
            var path = AUTO_UPDATE_SETTINGS_LOCATION;

            try
            {
                RegistryHelper.SetDWORDValue(Registry.CurrentUser, path, property, (int)configValue);
            }
            catch (Exception ex)
            {
                var fullPath = @"HKCU\" + path + @"\" + property;
                Log.Error("Failed to update property '" + fullPath + "'");
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Leaves autoDownload null when the value is absent or reading fails. Any stored nonzero
        /// value maps to true, so both 1 and 5 mean enabled.
        /// </summary>
        public static void SelectLocalConfiguration(out bool? autoDownload)
        {
            autoDownload = null;

            var property = LOCAL_AUTO_DOWNLOAD_PROPERTY;
            var path = AUTO_UPDATE_SETTINGS_LOCATION;

            try
            {
                var val = RegistryHelper.GetDWORDValueEx(Registry.CurrentUser, path, property);
                if (val.HasValue)
                {
                    autoDownload = val != 0u;
                }
            }
            catch (Exception ex)
            {
                var fullPath = @"HKCU\" + path + @"\" + property;
                Log.Error("Failed to select property '" + fullPath + "'");
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Sends the selected channel and the auto-download flag together. For example, channel
        /// "beta" with auto-download on gives ",update_channel:beta,auto_download:True". If no
        /// channels are loaded, the resulting exception is caught and published.
        /// </summary>
        private static void OnUpdateSettingsChanged()
        {
            Log.TraceEnter();
            try
            {
                string updateChannelInfo = string.Format(UPDATE_CHANNEL, WAgentOptions.Instance.UpdateChannels.SelectedChannelID);
                string autoDownloadInfo = string.Format(AUTO_DOWNLOAD, WAgentOptions.Instance.UpdateChannels.AutoDownload);
                VelveMexProcess.Start(IWL_SETTINGS_CHANGED + updateChannelInfo + autoDownloadInfo);
                Log.Debug(string.Format("sent settings changed message, channel: {0}, auto download: {1}", updateChannelInfo, autoDownloadInfo));
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Error, ex, "OnUpdateSettingsChanged");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Switching from CheckingUpdate to DownloadingUpdate here also releases the check
        /// watchdog.
        /// </summary>
        public void OnDownloadingUpdate()
        {
            Log.TraceEnter();
            View.SetUpdateInProgressText(LocalizableResources.IDS_DOWNLOADING_UPDATE);
            SetInProgressOperation(EInProgressOperation.DownloadingUpdate);
            Log.TraceExit();
        }

        public void OnInstallingUpdate()
        {
            Log.TraceEnter();
            View.SetUpdateInProgressText(LocalizableResources.IDS_INSTALLING_UPDATE);
            SetInProgressOperation(EInProgressOperation.InstallingUpdate);
            Log.TraceExit();
        }

        /// <summary>
        /// Releases an earlier watchdog if a check is already running, then resets the event so the
        /// new watchdog waits afresh. The Blank* reasons show a settings-retrieval message instead
        /// of the checking message.
        /// </summary>
        private void OnCheckingUpdate(EReasonToCheckUpdate reason)
        {
            // cancel previous checking
            if (IsCheckingUpdate)
            {
                _checkUpdateHandle.Set();
            }
            _checkUpdateHandle.Reset();
            switch (reason)
            {
                case EReasonToCheckUpdate.BlankAboutUpdate:
                case EReasonToCheckUpdate.BlankUpdateSettings:
                case EReasonToCheckUpdate.BlankWhatIsNew:
                    View.UpdateInProgress(LocalizableResources.IDS_RETRIVING_UPDATE_SETTINGS);
                    break;
                default:
                    View.UpdateInProgress(LocalizableResources.IDS_CHECKING_UPDATE);
                    break;
            }
            LastUpdateCheckingReason = reason;
            SetInProgressOperation(EInProgressOperation.CheckingUpdate);
            // Watchdog: WaitOne returns true when a state change signals the handle. It reports a
            // failure only if it timed out and the state is still CheckingUpdate, by sending a
            // failed check result over the named pipe.
            IWTaskHelper.Run_Async(() =>
            {
                if (!_checkUpdateHandle.WaitOne(NoResponseInterval) && IsCheckingUpdate)
                {
                    Log.Error("no response to checking updates, abort");
                    var eventData = new iwObjects.WIPCUpdateChecked()
                    {
                        Data = new iwObjects.WIPCUpdateCheckedData()
                        {
                            Result = false
                        }
                    };
                    iwObjects.WIPCClient<iwObjects.WIPCUpdateChecked>.Send("weldaVo Work autoupdate service pipe", eventData);
                }
            });
        }

        /// <summary>
        /// Only downloading and checking can be cancelled. In the None or InstallingUpdate state
        /// nothing is sent and the view is left alone.
        /// </summary>
        public void OnCancelUpdate()
        {
            Log.TraceEnter();
            try
            {
                string cancelOperation = string.Empty;
                switch (InProgressOperation)
                {
                    case EInProgressOperation.DownloadingUpdate:
                        cancelOperation = IWL_CANCEL_UPDATE_DOWNLOADING;
                        break;
                    case EInProgressOperation.CheckingUpdate:
                        cancelOperation = IWL_CANCEL_UPDATE_CHECKING;
                        break;
                }
                if (!string.IsNullOrEmpty(cancelOperation))
                {
                    VelveMexProcess.Start(cancelOperation);
                    Log.Debug(string.Format("sent cancel message, op: {0}", cancelOperation));
                    // The view is told to cancel before the state is reset. Resetting from
                    // CheckingUpdate also releases the watchdog.
                    View.CancelUpdate(IsUpdateAvailable);
                    ResetInProgressOperation();
                }
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Error, ex, "CheckUpdates");
            }
            Log.TraceExit();
        }

        public bool IsCheckingUpdate => InProgressOperation == EInProgressOperation.CheckingUpdate;

        private bool IsDownloadingUpdate => InProgressOperation == EInProgressOperation.DownloadingUpdate;

        /// <summary>
        /// Signalled by SetInProgressOperation when a check ends, and reset by OnCheckingUpdate at
        /// each new check. It is null after Dispose.
        /// </summary>
        private AutoResetEvent _checkUpdateHandle;

        /// <summary>
        /// Runs shutdown.exe with "-r -t 0", which asks Windows to restart with no delay.
        /// </summary>
        public void RestartMachine() { Log.Debug("invoke shutdown.exe"); VelveMexProcess.StartWithArguments("shutdown.exe", "-r -t 0"); }

        /// <summary>
        /// Reads and caches the current option. The first call also subscribes to options-file
        /// changes, so later edits to the option can be compared against this cached value.
        /// </summary>
        public bool ShouldHideAutoUpdateMenu()
        {
            Log.TraceEnter();
            HideAutoUpdateMenu = WAgentOptions.Instance.HideAutoUpdateMenu;
            if (oOptionsFileWatcher == null)
            {
                Log.Debug("start options file watcher");
                oOptionsFileWatcher = new iwObjects.WOptionsFileWatcher();
                oOptionsFileWatcher.OnOptionsFileChanged += UpdateMenuHideOptionMonitor_Changed;
            }
            Log.TraceExit(string.Format("{0}", HideAutoUpdateMenu));
            return HideAutoUpdateMenu;
        }

        /// <summary>
        /// A change in the hide option from the value cached at the last ShouldHideAutoUpdateMenu
        /// call restarts the view. Other changes to the options file are ignored.
        /// </summary>
        private void UpdateMenuHideOptionMonitor_Changed(object sender, EventArgs e)
        {
            Log.Debug(string.Format("options file Changed, current HideAutoUpdateMenu: {0}", HideAutoUpdateMenu));
            if (WAgentOptions.Instance.HideAutoUpdateMenu != HideAutoUpdateMenu)
            {
                Log.Info("Restarting self due to detected configuration change");
                View.Restart(true);
            }
        }

        /// <summary>
        /// Returns at once if a check is running. Otherwise it waits DelayInterval on a background
        /// task and sends a check request only if channels cannot be loaded from memory or the data
        /// file. It never enters the checking state, so no progress or watchdog follows.
        /// </summary>
        public void SilentCheckUpdates()
        {
            if (IsCheckingUpdate)
            {
                return;
            }
            IWTaskHelper.Run_Async(async () =>
            {
                await Task.Delay(DelayInterval);
                try
                {
                    if (IsUpdateChannelsMissing)
                    {
                        VelveMexProcess.Start(IWL_CHECK_UPDATE);
                        Log.Debug("sent check update request");
                    }
                }
                catch (Exception ex)
                {
                    iwObjects.WProdCloudLog.PublishException(ExceptionType.Error, ex, "SilentCheckUpdates");
                }
            });
        }

        /// <summary>
        /// Has side effects: when no channels are in memory, it replaces the stored channels with
        /// the data-file result, which may be null. If that result has channels it is pushed to the
        /// view and false is returned; otherwise it returns true.
        /// </summary>
        private bool IsUpdateChannelsMissing
        {
            get
            {
                bool result = false;
                if (WAgentOptions.Instance.UpdateChannels?.Channels?.Any() != true)
                {
                    WAgentOptions.Instance.UpdateChannels = GetUpdateChannelsFromDataFile();
                    if (WAgentOptions.Instance.UpdateChannels?.Channels?.Any() == true)
                    {
                        View.SetUpdateChannels(WAgentOptions.Instance.UpdateChannels);
                    }
                    else
                    {
                        result = true;
                    }
                }
                return result;
            }
        }

        public void ShowAboutUpdate()
        {
            Log.TraceEnter();
            if (IsUpdateChannelsMissing)
            {
                CheckUpdates(EReasonToCheckUpdate.BlankAboutUpdate);
            }
            else
            {
                View.ShowAboutUpdate();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Reads updateinfo.json from the local application data folder and returns null when the
        /// file is absent, the JSON gives null, or any step throws. Errors are logged only.
        /// </summary>
        private static WUpdateChannels GetUpdateChannelsFromDataFile()
        {
            WUpdateChannels result = null;
            string fullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"weldaVo\Work\AutoUpdate", "updateinfo.json");
            if (VelveMexFile.Exists(fullPath))
            {
                try
                {
                    Log.Debug(string.Format("read update channels from '{0}'", fullPath));
                    var jsonText = VelveMexFile.ReadAllText(fullPath);
                    var updateInfo = iwObjects.WJsonConvert.FromJsonString<iwObjects.WIPCUpdateAvailableData>(jsonText);
                    if (updateInfo != null)
                    {
                        if (updateInfo.UpdateChannels != null)
                        {
                            // A per-user auto-download value, when present, overrides the value in
                            // the file.
                            SelectLocalConfiguration(out var autoDownload);
                            if (autoDownload.HasValue)
                            {
                                updateInfo.UpdateChannels.AutoDownload = autoDownload.Value;
                            }
                        }
                        // A user-chosen channel replaces the file's selection only if it differs,
                        // case-insensitively, and exists in the file's channel list. For example,
                        // a user choice of "beta" with the file selecting "stable" switches to
                        // "beta" only if "beta" is listed.
                        string selectedChannel = WAgentOptions.Instance.UserSelectedUpdateChannel;
                        if (!string.IsNullOrEmpty(selectedChannel))
                        {
                            if (!selectedChannel.Equals(updateInfo.UpdateChannels?.SelectedChannel, StringComparison.OrdinalIgnoreCase))
                            {
                                if (updateInfo.UpdateChannels?.Channels?.FirstOrDefault(ch => ch.ID.Equals(selectedChannel, StringComparison.OrdinalIgnoreCase)) != null)
                                {
                                    Log.Debug(string.Format("self correct selected channel to {0}", selectedChannel));
                                    updateInfo.UpdateChannels.SelectedChannel = selectedChannel;
                                }
                            }
                        }
                        Log.Debug("convert to internal update channels object");
                        result = WUpdateChannels.Parse(updateInfo);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(string.Format("failed to get data from '{0}'", fullPath), ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Same pattern as ShowAboutUpdate: with no channel data it starts a check tagged
        /// BlankUpdateSettings, so OnUpdateAvailable opens the settings page once data arrives.
        /// </summary>
        public void ShowUpdateSettings()
        {
            Log.TraceEnter();
            if (IsUpdateChannelsMissing)
            {
                CheckUpdates(EReasonToCheckUpdate.BlankUpdateSettings);
            }
            else
            {
                View.ShowUpdateSettings();
            }
            Log.TraceExit();
        }

        public void ShowDismis()
        {
            Log.TraceEnter();
            View.ShowDimis();
            Log.TraceExit();
        }

        /// <summary>
        /// Precedence: the HKLM "Auto Download Update" value in the 32-bit registry view, then the
        /// same value in the default view, then "Default Auto Download and Install" in the default
        /// view. The first value found is copied to HKCU; if none is found, HKCU is left as it is.
        /// </summary>
        private static void SyncAutoDownloadUpdateFlag()
        {
            uint? policySetting = null;
            using (RegistryKey localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                policySetting = RegistryHelper.GetDWORDValueEx(localMachine32, AUTO_UPDATE_SETTINGS_AGENT_SERVICES_LOCATION, LOCAL_AUTO_DOWNLOAD_PROPERTY);
            }
            
            if (policySetting == null)
            {
                policySetting = RegistryHelper.GetDWORDValueEx(Registry.LocalMachine, AUTO_UPDATE_SETTINGS_AGENT_SERVICES_LOCATION, LOCAL_AUTO_DOWNLOAD_PROPERTY);
                if (!policySetting.HasValue)
                {
                    policySetting = RegistryHelper.GetDWORDValueEx(Registry.LocalMachine, AUTO_UPDATE_SETTINGS_AGENT_SERVICES_LOCATION, DEFAULT_AUTO_DOWNLOAD_AND_INSTAll);
                }
            }

            if (policySetting.HasValue)
            {
                RegistryHelper.SetDWORDValue(Registry.CurrentUser, AUTO_UPDATE_SETTINGS_LOCATION, LOCAL_AUTO_DOWNLOAD_PROPERTY, (int)policySetting.Value);
            }
        }

        /// <summary>
        /// Makes Dispose run its cleanup at most once.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Releases the check event and the options-file watcher. After this, _checkUpdateHandle is
        /// null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue && disposing)
            {
                _checkUpdateHandle?.Dispose();
                _checkUpdateHandle = null;
                oOptionsFileWatcher?.Dispose();
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
