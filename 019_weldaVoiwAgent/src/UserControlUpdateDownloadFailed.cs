/*
 * Shows a download failure as a fixed sentence plus an optional reason, with a Retry button
 * re-raised as ButtonRetryClicked for the owner to act on.
 */
using System;
using System.Drawing;

namespace weldaVo.iwAgent
{
    /// <summary>The banner telling that the update could not be downloaded, and why, with "retry".</summary>
    public class UserControlUpdateDownloadFailed : NotificationControl
    {
        public UserControlUpdateDownloadFailed()
        {
            BackColor = Color.FromArgb(253, 231, 233);
            Icon.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Error);
            // Null fills the label with the bare sentence before any reason is known.
            SetError(null);
            Rows.Controls.Add(NewButton("Retry", (sender, e) => ButtonRetryClicked?.Invoke(this, EventArgs.Empty)));
        }

        public event EventHandler ButtonRetryClicked;

        public void SetError(string error)
        {
            // The text is rebuilt on each call, so a new reason replaces the old one; null or
            // empty adds no trailing space.
            MessageLabel.Text = "The update could not be downloaded." + (string.IsNullOrEmpty(error) ? string.Empty : " " + error);
        }
    }
}
