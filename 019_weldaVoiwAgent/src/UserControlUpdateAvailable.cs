/*
 * Builds the page that offers an available update on the base control's icon, message label and
 * Rows panel. Each of its four buttons and links is turned into a parameterless event raised with
 * this control as sender, so the owner decides what installing, postponing, opening what's new or
 * opening the settings does.
 */
using System;

namespace weldaVo.iwAgent
{
    /// <summary>The page offering an available update: install, what's new, the update settings, close.</summary>
    public class UserControlUpdateAvailable : NotificationControl
    {
        public UserControlUpdateAvailable()
        {
            Icon.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Install);
            MessageLabel.Text = "A new version of weldaVo Work is available.";
            // Install now and Later share one row; Later raises ButtonCloseClicked, so the owner's
            // close handler also covers postponing.
            Rows.Controls.Add(NewRow(NewButton("Install now", (sender, e) => ButtonInstallClicked?.Invoke(this, EventArgs.Empty)),
                NewLink("Later", (sender, e) => ButtonCloseClicked?.Invoke(this, EventArgs.Empty))));
            Rows.Controls.Add(NewLink("What's new", (sender, e) => WhatIsNewClicked?.Invoke(this, EventArgs.Empty)));
            Rows.Controls.Add(NewLink("Update settings", (sender, e) => LinkLabelUpdateSettingsClicked?.Invoke(this, EventArgs.Empty)));
        }

        public event EventHandler ButtonCloseClicked;
        public event EventHandler ButtonInstallClicked;
        public event EventHandler WhatIsNewClicked;
        public event EventHandler LinkLabelUpdateSettingsClicked;
    }
}
