using System;
using System.Linq;
using weldaVo.Common.Properties;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwAgent
{   
    /// <summary>
    /// Class that handles the switching of different views
    /// and the relevant data.
    /// </summary>
    public class WViewManager : IWViewManager
    {
        /// <summary>
        /// Matched as a case-insensitive prefix of a product ID. Only a product whose ID starts
        /// with this string gets the installer error text added to its failure notification.
        /// </summary>
        private const string WDW_PRODUCT_ID = "weldaVo Work Desktop for Windows";
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="v">Object satisfying IViewAgentForm. Cannot be null.</param>
        public WViewManager(IViewAgentForm v)
        {
            // The view is required because every display method forwards to it.
            if (v == null)
            {
                throw new ArgumentNullException("v", "null IViewAgentForm object");
            }

            // VisibleBlocks reads DEFAULT_VISIBLE_BLOCKS here. That field's initialiser runs
            // before the constructor body, so it already holds StatusReport.
            View = v;
            VisibleBlocks = DEFAULT_VISIBLE_BLOCKS;
            // VisibleBlocks and PreviousVisibleBlocks form a one-level display stack. Zero means
            // nothing is saved, so a pop leaves the current blocks unchanged.
            PreviousVisibleBlocks = (EAgentVisibleBlocks)0;
            // MaxValue means no update is being shown. DateTime.Now minus MaxValue is negative, so
            // the 720-minute re-show test in OnUpdateAvailable cannot pass.
            UpdateAvailableSince = DateTime.MaxValue;
        }

        #endregion

        /// <summary>
        /// Starting display when nothing else is set.
        /// </summary>
        private readonly EAgentVisibleBlocks DEFAULT_VISIBLE_BLOCKS = EAgentVisibleBlocks.StatusReport;
        #region variables

        /// <summary>
        /// View Manager's view
        /// </summary>
        private IViewAgentForm View { get; set; }

        /// <summary>
        /// Keeps track of what is being displayed. This is used to update various
        /// parts of the view when things change.
        /// </summary>
        protected EAgentVisibleBlocks VisibleBlocks { get; set; }

        /// <summary>
        /// Keeps the blocks visible before update failed.
        /// </summary>
        protected EAgentVisibleBlocks PreviousVisibleBlocks { get; set; }

        /// <summary>
        /// Keeps the start of the period when update is available, for control of periodic display;
        /// </summary>
        protected DateTime UpdateAvailableSince { get; set; }

        /// <summary>
        /// This event gets raised to signal that a new notification should be made visible.
        /// </summary>
        public event DisplayNotificationEventHandler DisplayNotification;


        #endregion

        /// <summary>
        /// Function to delegate the work to the View Agent Form and display a request message.
        /// </summary>
        /// <param name="req">Control containing the request message.</param>
        public void DisplayRequest(IViewUserControlRequest req)
        {
            View.DisplayRequest(req);
        }

        /// <summary>
        /// Deletes all notifications in the View.
        /// </summary>
        public void ClearNotifications()
        {
            View.ClearNotifications();
        }

        /// <summary>
        /// Function to delegate the work to the View Agent Form and display a result message.
        /// </summary>
        /// <param name="res">Control containing the result message.</param>
        public void DisplayResult(IViewUserControlResult res)
        {
            View.DisplayResult(res);
        }

        /// <summary>
        /// Function sends the request to IView
        /// </summary>
        /// <param name="controls">Controls that need to be removed.</param>
        public void RemoveNotifications(object[] controls)
        {
            View.RemoveNotifications(controls);
        }

        /// <summary>
        /// Function to delegate the work to the View Agent Form and display a sync/checkin message.
        /// </summary>
        /// <param name="sync">Control containing the sync/checkin message.</param>
        public void DisplaySyncCheckin(IViewUserControlSyncCheckin sync)
        {
            View.DisplaySyncCheckin(sync);
        }

        /// <summary>
        /// Function updates the update channels to be displayed in the ViewAgentForm
        /// </summary>
        /// <param name="channels">Channels to be displayed.</param>
        public void SetUpdateChannels(WUpdateChannels channels)
        {
            View.SetUpdateChannels(channels);
        }

        /// <summary>
        /// Sets the error associated with the Download Failure in the view
        /// </summary>
        public void SetUpdateDownloadFailure(string error)
        {
            View.SetUpdateDownloadFailure(error);
        }

        /// <summary>
        /// Sets the text associated with the Update In Progress
        /// </summary>
        public void SetUpdateInProgressText(string text)
        {
            View.SetUpdateInProgressText(text);
        }

        /// <summary>
        /// Displays the Update In Progress message
        /// </summary>
        /// <param name="isUpdateAvailable"></param>
        public void CancelUpdate(bool isUpdateAvailable)
        {
            // Pop first so the banners are cleared from the base display, not from a sub-page.
            // InstallUpdate is then re-added only while an update is still available.
            VisibleBlocksPopStatck();
            HideBannerBlocks();
            if (isUpdateAvailable)
            {
                VisibleBlocks |= EAgentVisibleBlocks.InstallUpdate;
            }
            View.UpdateDisplayedBlocks(VisibleBlocks);
        }

        /// <summary>
        /// Cache the current display for later returns.
        /// </summary>
        /// <param name="blocks"></param>
        private void VisibleBlocksPushStack(EAgentVisibleBlocks blocks)
        {
            // Only one level is kept, so a second push loses the first saved set. From S, pushing
            // A gives previous S and current A. Pushing B then gives previous A and current B, and
            // S can no longer be reached. The pushed value replaces the whole set; it is not OR-ed
            // in.
            PreviousVisibleBlocks = VisibleBlocks;
            VisibleBlocks = blocks;
        }

        /// <summary>
        /// Return to the previously initiated display.
        /// </summary>
        private void VisibleBlocksPopStatck()
        {
            // An empty stack is a no-op. Two pops in a row therefore restore only once.
            if (PreviousVisibleBlocks == 0)
            {
                return;
            }

            // Clearing after restore keeps a later pop from restoring the same set again.
            VisibleBlocks = PreviousVisibleBlocks;
            PreviousVisibleBlocks = (EAgentVisibleBlocks)0;
        }

        /// <summary>
        /// Turn off all the update banners
        /// </summary>
        private void HideBannerBlocks()
        {
            // Removes every update banner but keeps StatusReport, UpdateAvailable, AboutUpdate and
            // UpdateSettings. The combined mask is 0x1F8E. For example, 0x083 (StatusReport,
            // InstallUpdate, UpdateInProgress) becomes 0x001.
            VisibleBlocks &= ~EAgentVisibleBlocks.InstallUpdate;
            VisibleBlocks &= ~EAgentVisibleBlocks.UpdateInProgress;
            VisibleBlocks &= ~EAgentVisibleBlocks.CheckUpdatesFailed;
            VisibleBlocks &= ~EAgentVisibleBlocks.UpdateFailed;
            VisibleBlocks &= ~EAgentVisibleBlocks.RestartAfterUpdate;
            VisibleBlocks &= ~EAgentVisibleBlocks.UpToDate;
            VisibleBlocks &= ~EAgentVisibleBlocks.UpdateDownloadFailed;
            VisibleBlocks &= ~EAgentVisibleBlocks.WdwUpdateSucceeded;
            VisibleBlocks &= ~EAgentVisibleBlocks.UpdateSucceeded;
        }
        /// <summary>
        /// Display Update In progress message
        /// </summary>
        public void UpdateInProgress(string message)
        {
            // The text is set before the blocks change, so the panel shows the new text when it
            // appears.
            View.SetUpdateInProgressText(message);
            VisibleBlocksPopStatck();
            HideBannerBlocks();
            VisibleBlocks |= EAgentVisibleBlocks.UpdateInProgress;
            View.UpdateDisplayedBlocks(VisibleBlocks);
        }
        /// <summary>
        /// Set display to install update view
        /// </summary>
        public void InstallUpdate(bool isAutoDownload)
        {
            VisibleBlocksPopStatck();
            HideBannerBlocks();
            // With auto download the build is already there, so no in-progress banner is shown.
            // Only the pop and the banner clearing apply.
            if (!isAutoDownload)
            {
                VisibleBlocks |= EAgentVisibleBlocks.UpdateInProgress;
            }
            View.UpdateDisplayedBlocks(VisibleBlocks);
        }

        /// <summary>
        /// Returns to the saved display. With an empty stack it only re-sends the current blocks.
        /// </summary>
        public void NavigateBack()
        {
            VisibleBlocksPopStatck();
            View.UpdateDisplayedBlocks(VisibleBlocks);
        }

        /// <summary>
        /// Show the privacy notice.
        /// </summary>
        public void ShowDimis()
        {
            // Same steps as NavigateBack: restore the saved display and re-send it.
            VisibleBlocksPopStatck();
            View.UpdateDisplayedBlocks(VisibleBlocks);
        }

        /// <summary>
        /// Get the bubble on auto update settings.
        /// </summary>
        public void ShowAboutUpdate()
        {
            // Pop before push so the saved set is the base display. Going from AboutUpdate to
            // UpdateSettings and then back returns to the base display, not to AboutUpdate. The
            // pushed page replaces the set, so StatusReport is not shown with it.
            VisibleBlocksPopStatck();
            VisibleBlocksPushStack(EAgentVisibleBlocks.AboutUpdate);
            View.UpdateDisplayedBlocks(VisibleBlocks);
        }

        /// <summary>
        /// Get the auto update settings.
        /// </summary>
        public void ShowUpdateSettings()
        {
            VisibleBlocksPopStatck();
            VisibleBlocksPushStack(EAgentVisibleBlocks.UpdateSettings);
            View.UpdateDisplayedBlocks(VisibleBlocks);
        }

        /// <summary>
        /// Display update available if isUpdateAvailable, or show the status report
        /// </summary>
        public void OnUpdateAvailableChanged(bool isUpdateAvailable)
        {
            VisibleBlocksPopStatck();
            HideBannerBlocks();
            if (isUpdateAvailable)
            {
                // InstallUpdate goes on the base set, which the next push saves as previous. From
                // 0x001, previous becomes 0x003 and current becomes 0x010. Going back then shows
                // the install option.
                VisibleBlocks |= EAgentVisibleBlocks.InstallUpdate;
                VisibleBlocksPushStack(EAgentVisibleBlocks.UpdateAvailable);
            }
            View.UpdateDisplayedBlocks(VisibleBlocks);
        }

        /// <summary>
        /// Display the IW Agent
        /// </summary>
        public void Show()
        {
            // When the form is already visible it is only focused, and the stack and blocks stay
            // as they are. When it is hidden, the pop makes it reopen on the base display rather
            // than on a sub-page.
            if (View.IsViewVisible)
            {
                View.FocusView();
            }
            else
            {
                VisibleBlocksPopStatck();
                View.UpdateDisplayedBlocks(VisibleBlocks);
            }
        }

        /// <summary>
        /// Hide the IW Agent GUI
        /// </summary>
        public void Hide()
        {
            // Nothing happens when the form is already hidden. The pop does not re-send blocks; it
            // only makes the next Show start from the base display.
            if (View.IsViewVisible)
            {
                VisibleBlocksPopStatck();
                View.HideView();
            }
        }

        /// <summary>
        /// Show a notification if the agen is not visible and options warrant.
        /// </summary>
        /// <param name="isFailure">Was this a failed operation</param>
        public void MakeMessageVisible(bool isFailure)
        {
            // A visible form already shows the blocks, so nothing is re-sent.
            if (View.IsViewVisible)
            {
                //If view is already visible no need to do anything
                return;
            }

            // ShowAttentionsOnly lets only failures through. When neither flag is set the view is
            // left alone.
            if (WAgentOptions.Instance.ShowAllNotifications || (WAgentOptions.Instance.ShowAttentionsOnly && isFailure))
            {
                View.UpdateDisplayedBlocks(VisibleBlocks);
            }
        }

        /// <summary>
        /// Response to the update state changing.
        /// </summary>
        /// <param name="prevIsCheckingUpdate">Was the prvious state still looking.</param>
        /// <param name="prevIsUpdateAvailable">Update availability before checking.</param>
        /// <param name="isUpdateAvailable">Is an update available after checking.</param>
        public void OnUpdateAvailable(bool prevIsCheckingUpdate, bool prevIsUpdateAvailable, bool isUpdateAvailable)
        {
            Log.TraceEnter($"prevIsCheckingUpdate: {prevIsCheckingUpdate}, prevIsUpdateAvailable: {prevIsUpdateAvailable}, isUpdateAvailable: {isUpdateAvailable}, UpdateAvailableSince: {UpdateAvailableSince:G}", 0);
            
            // && binds tighter than ||, so there are three triggers. The first is that
            // availability changed. The second is that a check just ended with an update
            // available, which re-shows it even if it was already available. The third is that an
            // update has been available for at least 720 minutes (12 hours) since it was last
            // shown. For example, shown at 08:00 and called again at 20:00 makes 720 minutes, so
            // it is shown again and the time is reset.
            if (prevIsUpdateAvailable != isUpdateAvailable 
                || prevIsCheckingUpdate && isUpdateAvailable 
                || (isUpdateAvailable && ((DateTime.Now - UpdateAvailableSince).TotalMinutes >= 720d)))
            {
                VisibleBlocksPopStatck();
                HideBannerBlocks();
                if (isUpdateAvailable)
                {
                    Log.Debug("make update available view visible", 0);
                    VisibleBlocks |= EAgentVisibleBlocks.InstallUpdate;
                    VisibleBlocksPushStack(EAgentVisibleBlocks.UpdateAvailable);
                }
                View.UpdateDisplayedBlocks(VisibleBlocks);
                // The timer restarts only when the banner is shown. MaxValue turns the 12-hour
                // re-show off.
                if (isUpdateAvailable)
                {
                    UpdateAvailableSince = DateTime.Now;
                }
                else
                {
                    UpdateAvailableSince = DateTime.MaxValue;
                }
            }
            else if (prevIsCheckingUpdate && !isUpdateAvailable)
            {
                VisibleBlocksPopStatck();
                HideBannerBlocks();
                // The saved set lacks UpToDate, so going back removes the banner.
                VisibleBlocksPushStack(VisibleBlocks | EAgentVisibleBlocks.UpToDate);
                View.UpdateDisplayedBlocks(VisibleBlocks);
            }
            Log.TraceExit(0);
        }

        /// <summary>
        /// Display the updates failed banner.
        /// </summary>
        /// <param name="error">Download failure error message.</param>
        public void OnUpdateDownloadFailed(string error)
        {
            // The error text is set before the banner becomes visible.
            View.SetUpdateDownloadFailure(error);
            VisibleBlocksPopStatck();
            HideBannerBlocks();
            // InstallUpdate is added to the base set, which becomes previous. The shown set drops
            // it and gets the failure banner instead. From 0x001, previous becomes 0x003 and
            // current becomes 0x009.
            VisibleBlocks |= EAgentVisibleBlocks.InstallUpdate;
            VisibleBlocksPushStack((VisibleBlocks & ~EAgentVisibleBlocks.InstallUpdate)  | EAgentVisibleBlocks.UpdateDownloadFailed);
            View.UpdateDisplayedBlocks(VisibleBlocks);
        }

        /// <summary>
        /// Display the check update failed banner.
        /// </summary>
        public void OnUpdateCheckFailed()
        {
            VisibleBlocksPopStatck();
            HideBannerBlocks();
            // Previous keeps the base set without the banner, so going back removes the
            // check-failed banner.
            VisibleBlocksPushStack(VisibleBlocks | EAgentVisibleBlocks.CheckUpdatesFailed);
            View.UpdateDisplayedBlocks(VisibleBlocks);
        }

        /// <summary>
        /// Reset the display to show update successful and restart needed?
        /// </summary>
        /// <param name="e">update successful details</param>
        /// <param name="isUpdateAvailable">after install is the update available again?</param>
        public void OnUpdateInstalled(WUpdateInstalledEventArgs e, bool isUpdateAvailable)
        {
            OnUpdateInstalled(e, isUpdateAvailable, false);
        }

        /// <summary>
        /// Display wdw update successful
        /// </summary>
        /// <param name="e">Wdw update successful details</param>
        /// <param name="isUpdateAvailable">after install is the update available again?</param>
        public void OnWdwUpdateInstalled(WUpdateInstalledEventArgs e, bool isUpdateAvailable)
        {
            OnUpdateInstalled(e, isUpdateAvailable, true);
        }

        /// <summary>
        /// Display a status report when an unattended update is completed.
        /// </summary>
        /// <param name="e">Detial of update result</param>
        /// <param name="isWdwInstalled">is WDW being installed</param>
        public void OnUnattendedUpdateInstalled(WUnattendedUpdateInstalledEventArgs e, bool isWdwInstalled)
        {
            // Only RestartMachine and UpdateChannels are carried over. isUpdateAvailable is passed
            // as false, so the unattended path never takes the failure branch.
            var newE = new WUpdateInstalledEventArgs()
            {
                RestartMachine = e.RestartMachine,
                UpdateChannels = e.UpdateChannels,
            };
            OnUpdateInstalled(newE, false, isWdwInstalled);
        }

        /// <summary>
        /// Reset the display to show update successful and restart needed?
        /// </summary>
        /// <param name="e">update successful details</param>
        /// <param name="isUpdateAvailable">after install is the update available again?</param>
        /// <param name="isWdwInstalled">is WDW being installed</param>
        private void OnUpdateInstalled(WUpdateInstalledEventArgs e, bool isUpdateAvailable, bool isWdwInstalled)
        {
            // All checks run before any display change, so an invalid message leaves the view as
            // it was. An empty channel list or an empty selected channel also raises
            // ArgumentNullException.
            if(e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            if(e.UpdateChannels?.Channels == null || !e.UpdateChannels.Channels.Any())
            {
                throw new ArgumentNullException(nameof(e), "empty update channel list in update installed message");
            }
            if(string.IsNullOrEmpty(e.UpdateChannels.SelectedChannelID))
            {
                throw new ArgumentNullException(nameof(e), "empty selected channel in update installed message");
            }
            VisibleBlocksPopStatck();
            HideBannerBlocks();
            //if IW core update fails, IW as a whole has failed. The rest doesn't matter.
            if (isUpdateAvailable)
            {
                // One failure notification is raised per product that is not up to date, with a
                // null sender. If no handler is attached, nothing is raised.
                foreach (var p in e.UpdateChannels.SelectedChannel.Products)
                {
                    if (!p.UpToDate)
                    {
                        string productUpdateErrMsg = string.Format(LocalizableResources.IDS_UPDATE_FAILED, p.Description);
                        if (p.ID.StartsWith(WDW_PRODUCT_ID, StringComparison.OrdinalIgnoreCase))
                        {
                            // An empty result for an unknown exit code means nothing is appended.
                            string installErrMsg = GetInstallErrorMessage();
                            if (!string.IsNullOrEmpty(installErrMsg))
                            {
                                productUpdateErrMsg += (" " + installErrMsg);
                            }
                        }
                        DisplayNotification?.Invoke(null, new WServiceResultEventArgs() { Timestamp = DateTime.Now, MessageId = WServiceEventArgs.IdFromMessage(new WIPCActivity() { ActivityType = WIPCActivityType.AutoUpdating }), ActivityType = WIPCActivityType.AutoUpdating, Message = productUpdateErrMsg, ColorCode = WServiceResultColorCode.Failure });
                    }
                }
                // The pushed set equals the current one, so previous also holds UpdateFailed and
                // going back keeps the banner. The order is failure first, then restart, then
                // success.
                VisibleBlocks |= EAgentVisibleBlocks.UpdateFailed;
                VisibleBlocksPushStack(VisibleBlocks);
            }
            else if (e.RestartMachine)
            {
                // As with failure, previous and current both keep RestartAfterUpdate, so going
                // back does not drop it.
                VisibleBlocks |= EAgentVisibleBlocks.RestartAfterUpdate;
                VisibleBlocksPushStack(VisibleBlocks);
            }
            else
            {
                if (isWdwInstalled)
                {
                    // OR-ing only into the pushed value leaves previous without the success
                    // banner, so going back removes it.
                    VisibleBlocksPushStack(VisibleBlocks | EAgentVisibleBlocks.WdwUpdateSucceeded);
                }
                else
                {
                    VisibleBlocksPushStack(VisibleBlocks | EAgentVisibleBlocks.UpdateSucceeded);
                }
            }
            View.UpdateDisplayedBlocks(VisibleBlocks);
            // An install ends the 12-hour re-show period.
            UpdateAvailableSince = DateTime.MaxValue;
        }

        /// <summary>
        /// Hide the update in progress display.
        /// NOTE: This will also roll back the display stack.
        /// </summary>
        public void StopProgress()
        {
            // Acts only while UpdateInProgress is in the current set. Otherwise the stack and
            // display are not touched.
            if ((VisibleBlocks & EAgentVisibleBlocks.UpdateInProgress) != 0)
            {
                VisibleBlocksPopStatck();
                HideBannerBlocks();
                View.UpdateDisplayedBlocks(VisibleBlocks);
            }
        }

        /// <summary>
        /// Restart the IW Agent.
        /// </summary>
        /// <param name="selfOnly">should Finder also be restarted</param>
        public void Restart(bool selfOnly)
        {
            Log.Debug($" {nameof(View)}.{nameof(View.RestartAgent)} called in {nameof(View)}.{nameof(View.RestartAgent)}", 0);
            View.RestartAgent(selfOnly);
        }

        /// <summary>
        /// Present a message box for OK/Cancel interactions.
        /// </summary>
        /// <param name="msgbox">Control containing the message</param>
        public void DisplayMessageBox(IViewUserControlMessageBox msgbox)
        {
            View.DisplayMessageBox(msgbox);
        }

        /// <summary>
        /// if install failed, get some meaningful msg
        /// </summary>
        /// <returns></returns>
        private static string GetInstallErrorMessage()
        {
            // Any int casts to the enum. Codes without a case fall to default, are logged, and
            // give an empty string.
            int code = WAgentOptions.Instance.InstallErrorCode;
            string message = string.Empty;
            //Value based on wdw installer exit code 
            switch ((WdwInstallerExitCode)code)
            {
                case WdwInstallerExitCode.INVALID_OPERATING_SYSTEM:
                    message = LocalizableResources.MESSAGE_INSTALL_FAILED_INVALID_OS;
                    break;
                case WdwInstallerExitCode.INVALID_OFFICE_VERSION:
                    message = LocalizableResources.MESSAGE_INSTALL_FAILED_INVALID_OFFICE;
                    break;
                case WdwInstallerExitCode.INSUFFICIENT_NET_VERSION:
                    message = LocalizableResources.MESSAGE_INSTALL_FAILED_INSUFFICIENT_NET;
                    break;
                    
                case WdwInstallerExitCode.WEBVIEW2_NOT_INSTALLED:
                    message = LocalizableResources.MESSAGE_INSTALL_FAILED_MISSING_WEBVIEW2 ;
                    break;
                
                case WdwInstallerExitCode.OFFICE_BITNESS_MISMATCH:
                    message = LocalizableResources.MESSAGE_INSTALL_FAILED_OFFICE_BITNESS_MISMATCH;
                    break;
                
                default:
                    //Unexpected error code
                    Log.Warn($"Unsupported error code: {code}");
                    break;
            }
            return message;
        }

        /// <summary>
        /// Factory method to create an instance of this class.
        /// </summary>
        public static Func<IViewAgentForm, IWViewManager> CreateInstance { get;  set; } = (IViewAgentForm v) => { return new WViewManager(v); };
    }
}
