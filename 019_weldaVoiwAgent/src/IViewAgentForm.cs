using System;
using System.Windows.Forms;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// General interface for the form that lets separate controls
    /// be created and updated. Also assists with managing control lifetime.
    /// </summary>
    public interface IViewAgentForm
    {
        /// <summary>
        /// Return a pointer to the actual object. Needed for forms to callbacks.
        /// </summary>
        object Object { get; }
        #region Display methods...

        /// <summary>
        /// Display a request message in the form.
        /// </summary>
        /// <param name="req">Control containing the message.</param>
        void DisplayRequest(IViewUserControlRequest req);

        /// <summary>
        /// Display a result message in the form.
        /// </summary>
        /// <param name="res">Control containing the message.</param>
        void DisplayResult(IViewUserControlResult res);

        /// <summary>
        /// Display a sync/checkin message in the form.
        /// </summary>
        /// <param name="sync">Control containing the message.</param>
        void DisplaySyncCheckin(IViewUserControlSyncCheckin sync);

        #endregion

        /// <summary>
        /// Update what should be displayed in the form.
        /// </summary>
        /// <param name="blocks">Message areas that should be visible.</param>
        void UpdateDisplayedBlocks(EAgentVisibleBlocks blocks);

        /// <summary>
        /// Hide the View Agent form.
        /// </summary>
        void HideView();

        /// <summary>
        /// Checks to see whether the View Agent form is currently displayed.
        /// </summary>
        bool IsViewVisible { get; }
        #region Notification controls

        /// <summary>
        /// Remove all notifications from the display.
        /// </summary>
        void ClearNotifications();

        /// <summary>
        /// Remove selected notifications from the display.
        /// </summary>
        /// <param name="controls">Specific controls to be removed.</param>
        void RemoveNotifications(object[] controls);

        /// <summary>
        /// Let the view hide itself after the pointer moves away.
        /// </summary>
        void EnableViewAutoHide();

        /// <summary>
        /// Keep the view visible, even when the pointer moves away.
        /// </summary>
        void DisableViewAutoHide();

        /// <summary>
        /// Set a display controlling option via the settings.
        /// </summary>
        /// <param name="option">What option is being changed.</param>
        /// <param name="value">New value of the option.</param>
        void SetDisplayedOption(EDisplayedOption option, object value);
        #endregion

        /// <summary>
        /// Display the error message that was returned as a result of Update Download Failure
        /// </summary>
        /// <param name="error">error to be displayed.</param>
        void SetUpdateDownloadFailure(string error);

        /// <summary>
        /// Set the list of update channels in the form's update channel dropdown.
        /// </summary>
        /// <param name="channels">list of channels to be displayed.</param>
        void SetUpdateChannels(WUpdateChannels channels);

        /// <summary>
        /// Set the text associated with the display for Update In Progress.
        /// </summary>
        /// <param name="text">update in progress display text</param>
        void SetUpdateInProgressText(string text);

        /// <summary>
        /// Hide the auto update option menu.
        /// </summary>
        void HideAutoUpdateMenu();

        /// <summary>
        /// Restart the Agent.
        /// </summary>
        void RestartAgent(bool selfOnly);

        #region Message Box controls

        /// <summary>
        /// Display a message box control
        /// </summary>
        /// <param name="msgbox">Control containing the message box.</param>
        void DisplayMessageBox(IViewUserControlMessageBox msgbox);
        #endregion
        /// <summary>
        /// Brings an already visible form forward. WViewManager.Show calls this only while
        /// IsViewVisible is true, and in that case it neither pops the display stack nor re-sends
        /// blocks. A hidden form is instead reached through UpdateDisplayedBlocks after a pop, so
        /// it opens on the base display rather than on a sub-page such as AboutUpdate or
        /// UpdateSettings. An implementation should not change the visible blocks here, because
        /// WViewManager does not track any change made by this call.
        /// </summary>
        void FocusView();

        #region Events

        /// <summary>
        /// View has been loaded.
        /// </summary>
        event EventHandler ViewLoad;

        /// <summary>
        /// View is closing.
        /// </summary>
        event FormClosingEventHandler ViewClosing;

        /// <summary>
        /// Hide button was clicked.
        /// </summary>
        event EventHandler HideViewClick;

        /// <summary>
        /// Show command received from out of proceess.
        /// </summary>
        event EventHandler ShowViewClick;

        /// <summary>
        /// Clear button was clicked.
        /// </summary>
        event EventHandler ClearAllNotificationsClick;

        /// <summary>
        /// Options menu selection changed.
        /// </summary>
        event DisplayedOptionChangedEventHandler DisplayedOptionChanged;

        /// <summary>
        /// Get auto update status/history bubble/page.
        /// </summary>
        event EventHandler UpdateSettingsClick;

        /// <summary>
        /// Get update privacy bubble.
        /// </summary>
        event EventHandler AboutUpdateClick;

        /// <summary>
        /// Go back to a previous page.
        /// </summary>
        event EventHandler ViewNavigateBack;

        /// <summary>
        /// Display the what is new help.
        /// </summary>
        event EventHandler WhatIsNewClick;

        /// <summary>
        /// Install the new build
        /// </summary>
        event EventHandler InstallUpdateClick;

        /// <summary>
        /// Check for updates.
        /// </summary>
        event EventHandler CheckUpdatesClick;

        /// <summary>
        /// Close the iw agent
        /// </summary>
        event EventHandler CancelUpdateClick;

        /// <summary>
        /// User agreed to restart after update
        /// </summary>
        event EventHandler RestartMachineClick;

        /// <summary>
        /// I'm going to restart. Should we take Finder down aswell?
        /// </summary>
        event EventHandler<bool> BeforeRestart;

        /// <summary>
        /// User dismis privacy bubble
        /// </summary>
        event EventHandler DismissClick;

        #endregion
    }
}
