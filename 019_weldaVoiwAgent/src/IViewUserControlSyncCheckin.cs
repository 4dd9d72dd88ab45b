using System;
using System.Linq;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Represents a sync or checkin grouping in the View Agent.
    /// There is one of these for each sync taking place, and 
    /// each one keeps track of progress as it goes.
    /// </summary>
    public interface IViewUserControlSyncCheckin
    {
        /// <summary>
        /// Return a pointer to the actual object. Needed for forms to callbacks.
        /// </summary>
        object Object { get; }
        /// <summary>
        /// Set the flag data.
        /// </summary>
        /// <param name="result">Flag information.</param>
        /// <returns>false if the newly selected options have nothing to do and should be removed.</returns>
        bool DataBinding(WSyncCheckinDetails result);

        /// <summary>
        /// Set the displayed message
        /// </summary>
        /// <param name="s">message text</param>
        void SetMessage(string s);

        /// <summary>
        /// Display only a portion of the detail links.
        /// </summary>
        /// <param name="threshold">Maximum number of links to show.</param>
        void ShowPartialDetails(int threshold);

        /// <summary>
        /// Display all the items.
        /// </summary>
        void ShowAllDetails();

        /// <summary>
        /// Add an item to the list of links.
        /// </summary>
        /// <param name="data">Information about the file to be added.</param>
        void AddDetailItem(DetailItemData data);
        
        /// <summary>
        /// Display the more link.
        /// </summary>
        void EnableViewAll();

        /// <summary>
        /// Hide the more link.
        /// </summary>
        void DisableViewAll();

        /// <summary>
        /// Disable the detail link. This is generally used to indicate that the
        /// check-in or sync is in progress for the designated link.
        /// </summary>
        /// <param name="item">Object that was returned when the link was added.</param>
        void DisableDetailItem(object item);

        /// <summary>
        /// Indicate the sync/checkin operation is finished.
        /// </summary>
        void DisableView();

        /// <summary>
        /// Remove the control from the GUI.
        /// </summary>
        void ClearView();

        /// <summary>
        /// Enable the detail link, probably after an error occurred.
        /// </summary>
        /// <param name="link">URI used to identify the link to be enabled.</param>
        void EnableDetailItem(string link);

        /// <summary>
        /// Hide the 'Upload all' link.
        /// </summary>
        void HideUploadAll();

        /// <summary>
        /// Display the 'Upload all' link.
        /// </summary>
        void ShowAsUploadAll();

        /// <summary>
        /// Display the 'Unlock all' link.
        /// </summary>
        void ShowAsUnlockAll();

        /// <summary>
        /// Show the snooze and dismiss controls.
        /// </summary>
        void ShowReminderControls();
        #region Events

        /// <summary>
        /// Control is loaded.
        /// </summary>
        event EventHandler ViewLoad;

        /// <summary>
        /// Clicking on the main body of the control.
        /// </summary>
        event EventHandler ToggleDetails;

        /// <summary>
        /// Upload all link is clicked.
        /// </summary>
        event EventHandler UploadAllItems;

        /// <summary>
        /// File link is clicked.
        /// </summary>
        event SyncCheckinActionEventHandler OpenItem;

        /// <summary>
        /// Upload link for a file is clicked.
        /// </summary>
        event SyncCheckinActionEventHandler UploadItem;

        /// <summary>
        /// Discard link for a file is clicked
        /// </summary>
        event SyncCheckinActionEventHandler DiscardItem;

        /// <summary>
        /// Snooze link is clicked.
        /// </summary>
        event EventHandler SnoozeReminder;

        /// <summary>
        /// Dismiss link is clicked.
        /// </summary>
        event EventHandler DismissReminder;
        #endregion
    }
}
