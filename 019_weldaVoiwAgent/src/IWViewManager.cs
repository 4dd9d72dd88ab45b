using System;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Interface for managing the state of the IW Agent
    /// </summary>
    public interface IWViewManager
    {
        /// <summary>
        /// This event gets raised to signal that a new notification should be made visible.
        /// </summary>
        event DisplayNotificationEventHandler DisplayNotification;

        /// <summary>
        /// Send a request to the view controller for display.
        /// </summary>
        /// <param name="req">Control representing the request.</param>
        void DisplayRequest(IViewUserControlRequest req);

        /// <summary>
        /// Delete all notification messages.
        /// </summary>
        void ClearNotifications();

        /// <summary>
        /// Send a result to the view controller  for display.
        /// </summary>
        /// <param name="res">Control representing the result.</param>
        void DisplayResult(IViewUserControlResult res);

        /// <summary>
        /// Delete the indicated notifications from the critical paths.
        /// </summary>
        /// <param name="controls">List of controls to delete.</param>
        void RemoveNotifications(object[] controls);

        /// <summary>
        /// Send a sync/checkin to the view manager for display.
        /// </summary>
        /// <param name="sync">Control representaing the sync/checkin.</param>
        void DisplaySyncCheckin(IViewUserControlSyncCheckin sync);

        /// <summary>
        /// Update the list of update channels displayed by the view GUI.
        /// </summary>
        /// <param name="channels">List of channels that can be selected.</param>
        void SetUpdateChannels(WUpdateChannels channels);

        /// <summary>
        /// Update download error message in the view GUI.
        /// </summary>
        /// <param name="error">error message to display</param>
        void SetUpdateDownloadFailure(string error);

        /// <summary>
        /// Update the update in progress text in the view GUI.
        /// </summary>
        /// <param name="text">update in progress text</param>
        void SetUpdateInProgressText(string text);

        /// <summary>
        /// Display a message box on the view.
        /// </summary>
        /// <param name="msgbox">Box to be presented.</param>
        void DisplayMessageBox(IViewUserControlMessageBox msgbox);

        /// <summary>
        /// Change the display from Update In Progress to some other page.
        /// </summary>
        /// <param name="isUpdateAvailable">Is there still an available update.</param>
        void CancelUpdate(bool isUpdateAvailable);

        /// <summary>
        /// Change the display to show Update is in progress.
        /// </summary>
        /// <param name="message">Message to be displayed</param>
        void UpdateInProgress(string message);

        /// <summary>
        /// Change the display to show an update is being installed.
        /// </summary>
        /// <param name="isAutoDownload">Has the build already been downloaded.</param>
        void InstallUpdate(bool isAutoDownload);

        /// <summary>
        /// Return to a 'previous' page of display.
        /// Will always follow a change of display.
        /// </summary>
        void NavigateBack();

        /// <summary>
        /// Get the iW auto update privacy prompt.
        /// </summary>
        void ShowAboutUpdate();

        /// <summary>
        /// Get the iW automatic update options and update history.
        /// </summary>
        void ShowUpdateSettings();

        /// <summary>
        /// Set the display to show that there is a pending update.
        /// </summary>
        /// <param name="isUpdateAvailable">Is it still available.</param>
        void OnUpdateAvailableChanged(bool isUpdateAvailable);

        /// <summary>
        /// Display the IW agent.
        /// </summary>
        void Show();

        /// <summary>
        /// Hide the GUI.
        /// </summary>
        void Hide();

        /// <summary>
        /// Force the IW agent to display, if an IW task failed.
        /// </summary>
        /// <param name="isFailure">Did a task fail.</param>
        void MakeMessageVisible(bool isFailure);
        #region update related

        /// <summary>
        /// Switch the display to show that update is available.
        /// </summary>
        /// <param name="prevIsCheckingUpdate">Were we searching for updates before this response.</param>
        /// <param name="prevIsUpdateAvailable">Was there an update before searching.</param>
        /// <param name="isUpdateAvailable">Is an update available now.</param>
        void OnUpdateAvailable(bool prevIsCheckingUpdate, bool prevIsUpdateAvailable, bool isUpdateAvailable);
        /// <summary>
        /// Switch the display to show that the update download failed.
        /// </summary>
        /// <param name="error">Error message describing the source of the failure.</param>
        void OnUpdateDownloadFailed(string error);
        
        /// <summary>
        /// Switch the dispay to show that the update check failed.
        /// </summary>
        void OnUpdateCheckFailed();

        /// <summary>
        /// Switch the dispaly from reporting update available to
        /// update installed.
        /// </summary>
        /// <param name="e">What installed successfully and if a restart is needed.</param>
        /// <param name="isUpdateAvailable">After &quot;installation&quot;, is there another update.</param>
        void OnUpdateInstalled(WUpdateInstalledEventArgs e, bool isUpdateAvailable);

        /// <summary>
        /// Show the WDW update succeeded.
        /// </summary>
        /// <param name="e">What installed successfully and if a restart is needed.</param>
        /// <param name="isUpdateAvailable">After &quot;installation&quot;, is there another update.</param>
        void OnWdwUpdateInstalled(WUpdateInstalledEventArgs e, bool isUpdateAvailable);
        /// <summary>
        /// Display a status report when an unattended update is completed.
        /// </summary>
        /// <param name="e">Detial of update result</param>
        /// <param name="isWdwInstalled">is WDW being installed</param>
        void OnUnattendedUpdateInstalled(WUnattendedUpdateInstalledEventArgs e, bool isWdwInstalled);

        /// <summary>
        /// Restart the IW Agent process.
        /// </summary>
        /// <param name="selfOnly">should Finder also be restarted</param>
        void Restart(bool selfOnly);

        /// <summary>
        /// Get the DIMIS privacy notice.
        /// </summary>
        void ShowDimis();
        #endregion
        /// <summary>
        /// Stop the In Progress display.
        /// </summary>
        void StopProgress();
    }
}
