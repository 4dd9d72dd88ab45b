/*
 * A notification banner with the can-update icon and a fixed message. One row holds an Install
 * button and a "What's new" link, which raise ButtonInstallClicked and WhatIsNewClicked.
 */
using System;

namespace weldaVo.iwAgent
{
    /// <summary>The banner telling that an update can be installed.</summary>
    public class UserControlInstallUpdate : NotificationControl
    {
        public UserControlInstallUpdate()
        {
            Icon.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.CanUpdate);
            MessageLabel.Text = "An update is ready to install.";
            Rows.Controls.Add(NewRow(NewButton("Install", (sender, e) => ButtonInstallClicked?.Invoke(this, EventArgs.Empty)),
                NewLink("What's new", (sender, e) => WhatIsNewClicked?.Invoke(this, EventArgs.Empty))));
        }

        public event EventHandler ButtonInstallClicked;
        public event EventHandler WhatIsNewClicked;
    }
}
