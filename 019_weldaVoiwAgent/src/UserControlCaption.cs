/*
 * Builds a 40-pixel white caption bar with the logo docked left and the configure and close
 * buttons docked right; clicking a button raises ButtonConfigureClicked or ButtonCloseClicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldaVo.iwAgent
{
    /// <summary>The window's caption: the logo, the configure menu button and the close button.</summary>
    public class UserControlCaption : UserControl
    {
        public UserControlCaption()
        {
            BackColor = Color.White;
            Height = 40;
            var close = NewButton(LoadedImages.EWorkImages.Close, "Close", (sender, e) => ButtonCloseClicked?.Invoke(this, EventArgs.Empty));
            var configure = NewButton(LoadedImages.EWorkImages.Configure, "Configure", (sender, e) => ButtonConfigureClicked?.Invoke(this, EventArgs.Empty));
            var logo = new PictureBox { Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Logo), SizeMode = PictureBoxSizeMode.Zoom, Dock = DockStyle.Left, Width = 110 };
            // Docking lays out the last added control first, so close, added last, takes the right
            // edge with configure beside it.
            Controls.Add(logo);
            Controls.Add(configure);
            Controls.Add(close);
        }

        public event EventHandler ButtonCloseClicked;
        public event EventHandler ButtonConfigureClicked;

        /// <summary>
        /// Makes a 36-pixel-wide picture button with a hand cursor, the given image and accessible
        /// name, wired to the click handler.
        /// </summary>
        private static CustomPictureBox NewButton(LoadedImages.EWorkImages image, string name, EventHandler click)
        {
            var button = new CustomPictureBox { Image = LoadedImages.GetImage(image), SizeMode = PictureBoxSizeMode.CenterImage, Dock = DockStyle.Right, Width = 36, AccessibleName = name, Cursor = Cursors.Hand };
            button.Click += click;
            return button;
        }
    }
}
