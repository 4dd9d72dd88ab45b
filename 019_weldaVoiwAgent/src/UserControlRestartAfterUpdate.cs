/*
 * Shows a restart banner on the shared notification layout: the header holds the icon and message,
 * and a button below raises ButtonRestartClicked, which does nothing if no one has subscribed.
 */
using System;

namespace weldaVo.iwAgent
{
    /// <summary>The banner asking to restart the machine to finish the update.</summary>
    public class UserControlRestartAfterUpdate : NotificationControl
    {
        public UserControlRestartAfterUpdate()
        {
            Icon.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Retry);
            MessageLabel.Text = "Restart the computer to finish the update.";
            // The sender is this banner rather than the button, so handlers see the control that
            // owns the event.
            Rows.Controls.Add(NewButton("Restart now", (sender, e) => ButtonRestartClicked?.Invoke(this, EventArgs.Empty)));
        }

        public event EventHandler ButtonRestartClicked;
    }
}
