using System;
using System.Windows.Forms;
using weldaVo.Common.Properties;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>The update bar's content: the message that updates were installed, and the link to their notes.</summary>
    public class WUpdatesInfoControl : UserControl, IWUpdatesInfoControl
    {
        public WUpdatesInfoControl()
        {
            var link = new LinkLabel { Name = "UpdatesLink", Text = LocalizableResources.UPDATES_INSTALLED, Dock = DockStyle.Fill };
            link.LinkClicked += (sender, e) => HyperLinkClick?.Invoke(this, EventArgs.Empty);
            Controls.Add(link);
        }

        public event EventHandler HyperLinkClick;
    }
}
