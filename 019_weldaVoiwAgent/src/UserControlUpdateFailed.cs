/*
 * Shows a fixed banner saying the update could not be installed, with a Try again button whose
 * click is re-raised as ButtonTryAgainClicked; the owner decides what retrying does.
 */
using System;
using System.Drawing;

namespace weldaVo.iwAgent
{
    /// <summary>The banner telling that the update failed, with "try again".</summary>
    public class UserControlUpdateFailed : NotificationControl
    {
        public UserControlUpdateFailed()
        {
            BackColor = Color.FromArgb(253, 231, 233);
            Icon.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Error);
            MessageLabel.Text = "The update could not be installed.";
            Rows.Controls.Add(NewButton("Try again", (sender, e) => ButtonTryAgainClicked?.Invoke(this, EventArgs.Empty)));
        }

        public event EventHandler ButtonTryAgainClicked;
    }
}
