using System;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Handles product code updates.
    /// </summary>
    public interface IWUpdateManager: IDisposable
    {
        #region Events

        /// <summary>
        /// Update service says an update is available.
        /// </summary>
        /// <param name="e">Information about what to install.</param>
        void OnUpdateAvailable(WUpdateAvailableEventArgs e);

        /// <summary>
        /// Update service indicates an update has been downloaded.
        /// </summary>
        /// <param name="e">Results of downloading the update.</param>
        void OnUpdateDownloaded(WUpdateDownloadedEventArgs e);


        /// <summary>
        /// Update service says update has been installed.
        /// </summary>
        /// <param name="e">What was and wasn't installed.</param>
        void OnUpdateInstalled(WUpdateInstalledEventArgs e);


        #endregion

        /// <summary>
        /// Install the latest update(s).
        /// </summary>
        void InstallUpdate();

        /// <summary>
        /// Open a webpage for 'what is new' in the latest build
        /// </summary>
        void ShowWhatIsNew();

        /// <summary>
        /// Contact the cloud to find out if there are updates available.
        /// </summary>
        void CheckUpdates();

        /// <summary>
        /// User selected a new channel to use.
        /// </summary>
        /// <param name="channelDescription">channel to select</param>
        void OnUpdateChannelSelectionChanged(string channelDescription);

        /// <summary>
        /// Update service is getting builds, lets update the display.
        /// </summary>
        void OnDownloadingUpdate();

        /// <summary>
        /// Update service is in the process of installing updates.
        /// </summary>
        void OnInstallingUpdate();

        /// <summary>
        /// Cancel the in progress update.
        /// </summary>
        void OnCancelUpdate();

        /// <summary>
        /// Check if there is an update available.
        /// </summary>
        bool IsUpdateAvailable { get; }
        
        /// <summary>
        /// Check if updates are currently being checked.
        /// </summary>
        bool IsCheckingUpdate { get; }

        /// <summary>
        /// User agreed to restart the machine.
        /// </summary>
        void RestartMachine();

        /// <summary>
        /// User changed the auto update option.
        /// </summary>
        /// <param name="value"></param>
        void OnAutoDownloadOptionChanged(bool value);

        /// <summary>
        /// Update service indicates checking has completed.
        /// </summary>
        /// <param name="e">Check resutls.</param>
        void OnUpdateChecked(WUpdateCheckedEventArgs e);

        /// <summary>
        /// Check for updates without displaying anything.
        /// This was needed for logout from Finder WDW
        /// </summary>
        void SilentCheckUpdates();

        /// <summary>
        /// Get the iW auto update privacy prompt.
        /// </summary>
        void ShowAboutUpdate();

        /// <summary>
        /// Get the iW automatic update options and update history.
        /// </summary>
        void ShowUpdateSettings();

        /// <summary>
        /// Tells whether the auto update controls should be hidden. The same idea appears as the
        /// HideAutoUpdateMenu option and as the form's HideAutoUpdateMenu method, which hides the
        /// auto update option menu.
        /// </summary>
        bool ShouldHideAutoUpdateMenu();

        /// <summary>
        /// Update service indicates an unattended update has been installed.
        /// </summary>
        /// <param name="e">What was and wasn't installed.</param>
        void OnUnattendedUpdateInstalled(WUnattendedUpdateInstalledEventArgs e);

        /// <summary>
        /// Get the DIMIS privacy notice.
        /// </summary>
        void ShowDismis();
    }
}
