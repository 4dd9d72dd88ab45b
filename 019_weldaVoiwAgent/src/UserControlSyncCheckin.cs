/*
 * Shows one sync/check-in list on a pale yellow background: a row per document in a top-down
 * panel, then a row with the upload-all button and the "View all" link, then the hidden
 * snooze/dismiss row. Each document row holds its DetailItemData in Tag, and its links raise
 * OpenItem, UploadItem or DiscardItem with that data. The manager disables rows by matching Tag.
 * The button text, set by ShowAsUploadAll or ShowAsUnlockAll, also decides the label of each row's
 * action link, so it must be set before items are added.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// A sync/check-in list in the panel: its documents, each opened by its name and uploaded or
    /// discarded by its links; "upload all" (or "check in all"), "view all", and for reminders
    /// snooze and dismiss.
    /// </summary>
    public class UserControlSyncCheckin : NotificationControl, IViewUserControlSyncCheckin
    {
        private readonly FlowLayoutPanel _items = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Margin = new Padding(24, 0, 0, 0) };
        private readonly Button _uploadAll;
        private readonly LinkLabel _viewAll;
        private readonly FlowLayoutPanel _reminder;

        public UserControlSyncCheckin()
        {
            BackColor = Color.FromArgb(253, 247, 221);
            Icon.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Upload);
            _uploadAll = NewButton("Upload all", (sender, e) => UploadAllItems?.Invoke(this, EventArgs.Empty));
            _viewAll = NewLink("View all", (sender, e) => ToggleDetails?.Invoke(this, EventArgs.Empty));
            _reminder = NewRow(NewLink("Snooze", (sender, e) => SnoozeReminder?.Invoke(this, EventArgs.Empty)), NewLink("Dismiss", (sender, e) => DismissReminder?.Invoke(this, EventArgs.Empty)));
            // Only ShowReminderControls makes the snooze/dismiss row visible.
            _reminder.Visible = false;
            Rows.Controls.Add(_items);
            Rows.Controls.Add(NewRow(_uploadAll, _viewAll));
            Rows.Controls.Add(_reminder);
            Load += (sender, e) => ViewLoad?.Invoke(this, e);
        }

        public event EventHandler ViewLoad;
        public event EventHandler ToggleDetails;
        public event EventHandler UploadAllItems;
        public event SyncCheckinActionEventHandler OpenItem;
        public event SyncCheckinActionEventHandler UploadItem;
        public event SyncCheckinActionEventHandler DiscardItem;
        public event EventHandler SnoozeReminder;
        public event EventHandler DismissReminder;

        /// <summary>Sets the list's message; false when the list names no document.</summary>
        public bool DataBinding(WSyncCheckinDetails result)
        {
            // A list without a message of its own gets a text chosen by its detail type; any other
            // type gets the close-reminder text.
            string text = result.Message;
            if (string.IsNullOrEmpty(text))
            {
                text = result is WSyncCheckinUploadDetails ? "These documents changed here and are not on the server yet:"
                    : result is WSyncCheckinUnlockOverdueDetails ? "These documents have been checked out longer than allowed:"
                    : result is WSyncCheckinOpenOverdueDetails ? "These documents have been open a long time:"
                    : "Close these documents when you are done with them:";
            }
            SetMessage(text);
            // The result tells the caller whether to show the list or treat it as empty.
            return SyncCheckinViewManager.ItemsOf(result).Length > 0;
        }

        public void SetMessage(string s) => Ui(() => MessageLabel.Text = s);

        public void ShowPartialDetails(int threshold) => Ui(() =>
        {
            foreach (Control row in _items.Controls)
            {
                // A threshold of 5 keeps rows 0 to 4 visible.
                row.Visible = _items.Controls.IndexOf(row) < threshold;
            }
            _viewAll.Text = "View all";
        });

        public void ShowAllDetails() => Ui(() =>
        {
            foreach (Control row in _items.Controls)
            {
                row.Visible = true;
            }
            _viewAll.Text = "Show less";
        });

        public void AddDetailItem(DetailItemData data) => Ui(() =>
        {
            var args = new SyncCheckinActionEventArgs { Item = data };
            var row = NewRow(NewLink(data.Text, (sender, e) => OpenItem?.Invoke(this, args)));
            // Only items with an action link get the Upload or Check in link; every row gets
            // Discard.
            if (!string.IsNullOrEmpty(data.ActionIWL))
            {
                // The link reads "Check in" when ShowAsUnlockAll has set the button text.
                row.Controls.Add(NewLink(_uploadAll.Text == "Check in all" ? "Check in" : "Upload", (sender, e) => UploadItem?.Invoke(this, args)));
            }
            row.Controls.Add(NewLink("Discard", (sender, e) => DiscardItem?.Invoke(this, args)));
            // Tag holds the data object so that DisableDetailItem can find the row by reference.
            row.Tag = data;
            // The tooltip, which ItemsOf fills with the file path, goes on the name link, the
            // row's first control.
            new ToolTip().SetToolTip(row.Controls[0], data.Tooltip);
            _items.Controls.Add(row);
        });

        public void EnableViewAll() => Ui(() => _viewAll.Visible = true);

        public void DisableViewAll() => Ui(() => _viewAll.Visible = false);

        public void DisableDetailItem(object item) => Ui(() =>
        {
            // Rows are matched by reference to the DetailItemData passed to AddDetailItem.
            foreach (Control row in _items.Controls.Cast<Control>().Where(r => r.Tag == item))
            {
                row.Enabled = false;
            }
        });

        public void EnableDetailItem(string link) => Ui(() =>
        {
            // Rows are found by their action link rather than by Tag identity.
            foreach (Control row in _items.Controls.Cast<Control>().Where(r => (r.Tag as DetailItemData)?.ActionIWL == link))
            {
                row.Enabled = true;
            }
        });

        public void DisableView() => Ui(() => Enabled = false);

        public void ClearView() => Ui(() =>
        {
            // Copied first because disposing a row removes it from the panel being enumerated.
            // Enabled is restored because DisableView may have turned the whole list off.
            foreach (Control row in _items.Controls.Cast<Control>().ToArray())
            {
                row.Dispose();
            }
            Enabled = true;
        });

        public void HideUploadAll() => Ui(() => _uploadAll.Visible = false);

        public void ShowAsUploadAll() => Ui(() =>
        {
            _uploadAll.Text = "Upload all";
            _uploadAll.Visible = true;
        });

        public void ShowAsUnlockAll() => Ui(() =>
        {
            _uploadAll.Text = "Check in all";
            _uploadAll.Visible = true;
        });

        public void ShowReminderControls() => Ui(() => _reminder.Visible = true);
    }
}
