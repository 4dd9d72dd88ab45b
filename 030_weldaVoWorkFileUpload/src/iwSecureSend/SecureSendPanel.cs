/*
 * Lays out an options strip (expiry picker, sharing box and watermark box) above a scrolling
 * top-down list of AttachmentRow controls. A map from attachment id to row lets the uploader's
 * per-id calls reach the right row, and ids with no row are ignored. The option setters keep the
 * controls consistent: the longest share time bounds the picker, enforcing restriction clears and
 * locks sharing, and the watermark box shows only while it is allowed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace iwSecureSend
{
    /// <summary>
    /// The secure-send panel shown with a message: the expiry date (limited to the longest share
    /// time the server allows), whether recipients may share the files and whether they get a
    /// watermark, and the list of attachments with their upload state. The row actions raise the
    /// panel's events with the attachment's id.
    /// </summary>
    public class SecureSendPanel : UserControl, IiwSecureSendPanel
    {
        /// <summary>
        /// A MinDate of today stops past expiry dates from being picked.
        /// </summary>
        readonly DateTimePicker expires = new DateTimePicker { Format = DateTimePickerFormat.Short, MinDate = DateTime.Today };
        readonly CheckBox sharing = new CheckBox { AutoSize = true, Text = SecureSendRes.AllowSharing };
        readonly CheckBox watermark = new CheckBox { AutoSize = true, Text = SecureSendRes.AddWatermark, Visible = false };
        readonly FlowLayoutPanel list = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
        readonly Dictionary<string, AttachmentRow> rows = new Dictionary<string, AttachmentRow>();
        bool allowAddWatermark;
        /// <summary>
        /// -1 means no limit until the setter is called, since only values above zero bound the
        /// picker.
        /// </summary>
        long maxShareExpiryTime = -1;
        bool enforceSharingRestricted;

        public event EventHandler<string> OnAttachmentRemove;
        public event EventHandler<string> OnTryAgain;
        public event EventHandler<string> OnFileClicked;
        public event EventHandler<string> OnCopyLink;

        public SecureSendPanel()
        {
            var options = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            options.Controls.AddRange(new Control[] { new Label { AutoSize = true, Text = SecureSendRes.Expires }, expires, sharing, watermark });
            // WinForms docks the control added last first, so options takes the top and the Fill
            // list gets the space left below it; adding them the other way round would let the
            // list cover the strip.
            Controls.Add(list);
            Controls.Add(options);
        }

        public bool AllowAddWatermark
        {
            get { return allowAddWatermark; }
            set { allowAddWatermark = watermark.Visible = value; }
        }

        public long MaxShareExpiryTime
        {
            get { return maxShareExpiryTime; }
            set
            {
                maxShareExpiryTime = value;
                // For a value of 7, MaxDate becomes the last tick of the day seven days after
                // today. The earlier choice is then passed back through ExpirationDate, which
                // clamps it into the new range.
                DateTime chosen = expires.Value;
                expires.MaxDate = value > 0 ? DateTime.Today.AddDays(value + 1).AddTicks(-1) : DateTimePicker.MaximumDateTime;
                ExpirationDate = chosen;
            }
        }

        public bool EnforceSharingRestricted
        {
            get { return enforceSharingRestricted; }
            set
            {
                enforceSharingRestricted = value;
                sharing.Enabled = !value;
                // The &= clears the box when restriction turns on, and leaves the user's choice as
                // it is when restriction turns off.
                sharing.Checked &= !value;
            }
        }

        public bool AllowSharing
        {
            get { return sharing.Checked; }
            // While sharing is restricted, a request to allow it still leaves the box unchecked.
            set { sharing.Checked = value && !enforceSharingRestricted; }
        }

        public bool AddWatermark
        {
            // Reports false while the watermark is not allowed, even if the hidden box is still
            // checked.
            get { return allowAddWatermark && watermark.Checked; }
            set { watermark.Checked = value; }
        }

        /// <summary>Kept between today and the longest share time.</summary>
        public DateTime ExpirationDate
        {
            get { return expires.Value; }
            // Clamps into MinDate..MaxDate: with a 7-day limit, a date 30 days away becomes the
            // limit's last instant, and yesterday becomes today.
            set { expires.Value = value < expires.MinDate ? expires.MinDate : value > expires.MaxDate ? expires.MaxDate : value; }
        }

        public void AddAttachment(string id, string name, long size)
        {
            // Removing first means adding an existing id replaces its row instead of leaving the
            // old row orphaned in the list.
            RemoveAttachment(id);
            var row = new AttachmentRow(name, size);
            // The handlers capture the id, not the row, so every event reports the attachment's id
            // to the owner.
            row.FileName.LinkClicked += (s, e) => OnFileClicked?.Invoke(this, id);
            row.TryAgain.LinkClicked += (s, e) => OnTryAgain?.Invoke(this, id);
            row.CopyLink.LinkClicked += (s, e) => OnCopyLink?.Invoke(this, id);
            row.Remove.LinkClicked += (s, e) => OnAttachmentRemove?.Invoke(this, id);
            rows[id] = row;
            list.Controls.Add(row);
        }

        public void RemoveAttachment(string id)
        {
            if (rows.TryGetValue(id, out AttachmentRow row))
            {
                rows.Remove(id);
                list.Controls.Remove(row);
                // Dispose frees the row's controls; after this, Row(id) returns null and later
                // state calls for this id do nothing.
                row.Dispose();
            }
        }

        public void UpdateProgress(string id, int percentProgress) => Row(id)?.Uploading(percentProgress);

        public void Uploaded(string id) => Row(id)?.Uploaded();

        public void Failed(string id) => Row(id)?.Failed();

        public void Pending(string id) => Row(id)?.Pending();

        /// <summary>
        /// Returns null for an unknown id, which the ?. calls above turn into a no-op.
        /// </summary>
        AttachmentRow Row(string id) => rows.TryGetValue(id, out AttachmentRow row) ? row : null;
    }
}
