using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldaVo.iwAgent
{
    /// <summary>About the updates (layout and texts from iwAgentRes): the products of the selected channel and their state, and "check for updates".</summary>
    public class UserControlAboutUpdate : LocalizableUserControlAboutUpdate
    {
        public UserControlAboutUpdate()
        {
            pictureBoxBack.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.GoBack);
            pictureBoxBack.Click += (sender, e) => ButtonCloseClicked?.Invoke(this, EventArgs.Empty);
            buttonCheckUpdates.Click += (sender, e) => ButtonCheckUpdatesClicked?.Invoke(this, EventArgs.Empty);
            listBoxProducts.DrawItem += ListBoxProducts_DrawItem;
        }

        public event EventHandler ButtonCloseClicked;
        public event EventHandler ButtonCheckUpdatesClicked;

        /// <summary>Lists the channel's products: "name – up to date", "– update available" or "– not installed".</summary>
        public void SetUpdatedChannel(WUpdateChannel channel)
        {
            listBoxProducts.Items.Clear();
            foreach (WUpdatedProductDetail product in channel?.Products ?? new WUpdatedProductDetail[0])
            {
                string state = !product.Installed ? "not installed" : product.UpToDate ? "up to date" : "update available";
                listBoxProducts.Items.Add($"{product.Description} – {state}");
            }
        }

        private void ListBoxProducts_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                TextRenderer.DrawText(e.Graphics, listBoxProducts.Items[e.Index].ToString(), e.Font, e.Bounds, Color.FromArgb(51, 51, 51), TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }
        }
    }
}
