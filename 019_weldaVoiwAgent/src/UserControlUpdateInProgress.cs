/*
 * Shows an update step that is under way: a marquee progress bar, a message the owner sets for the
 * current step through SetProgressText, and a Cancel link re-raised as ButtonCancelClicked.
 */
using System;
using System.Windows.Forms;

namespace weldaVo.iwAgent
{
    /// <summary>The banner of an update step under way (checking, downloading, installing), with "cancel".</summary>
    public class UserControlUpdateInProgress : NotificationControl
    {
        public UserControlUpdateInProgress()
        {
            Icon.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Download);
            // Marquee style animates without a progress value, so nothing has to move the bar
            // forward.
            Rows.Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Width = 300, Height = 8, Margin = new Padding(8, 2, 8, 2) });
            Rows.Controls.Add(NewLink("Cancel", (sender, e) => ButtonCancelClicked?.Invoke(this, EventArgs.Empty)));
        }

        public event EventHandler ButtonCancelClicked;

        public void SetProgressText(string text)
        {
            MessageLabel.Text = text;
        }
    }
}
