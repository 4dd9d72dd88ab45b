/*
 * Custom-paints a context menu: menu items get a white background, a light blue fill when
 * selected, a fixed-width icon column and gray text, and separators get a thin line. Hook is
 * called with the menu and a scale factor. It scales the menu and each item, loads the two
 * checkmark icons when checkmarks are shown, and attaches the paint handler to every item.
 * Painting errors are published instead of thrown, and Dispose releases the icons.
 */
using System;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.iwAgent
{
    [ExcludeFromCodeCoverage]
    public class OwnerDrawConfigureMenu : IDisposable
    {
        /// <summary>
        /// False until Hook sets it. The checkmark icons exist only when it is true.
        /// </summary>
        private bool ShowCheckmark { get; set; }

        private Icon _iconCheckmark, _iconCheckmarkHighlight;

        public OwnerDrawConfigureMenu()
        {
            ShowCheckmark = false;
        }

        /// <summary>
        /// Scales the whole menu, then gives each item a fixed size: the menu's width, with a
        /// height equal to the item's current height times the vertical scale. Margins are scaled
        /// per axis. Example: a 22-pixel item at a scale of 1.5 becomes 33 pixels high.
        /// </summary>
        public void Hook(ContextMenuStrip menuStrip, SizeF scaleFactor, bool showCheckmark = true)
        {
            // scale
            menuStrip.Scale(scaleFactor);

            ShowCheckmark = showCheckmark;

            // prepare icons
            if (ShowCheckmark)
            {
                _iconCheckmark = new Icon(Properties.Resources.checkmark, SystemInformation.SmallIconSize);
                _iconCheckmarkHighlight = new Icon(Properties.Resources.checkmark_highlight, SystemInformation.SmallIconSize);
            }

            // AutoSize is turned off first so the explicit size set next is kept.
            foreach (ToolStripItem item in menuStrip.Items)
            {
                // Not AutoSize
                item.AutoSize = false;
                // Size
                item.Size = new Size(menuStrip.Width, (int)(item.Height * scaleFactor.Height));
                // Padding
                item.Margin = new Padding((int)(item.Margin.Left * scaleFactor.Width),
                                        (int)(item.Margin.Top * scaleFactor.Height),
                                        (int)(item.Margin.Right * scaleFactor.Width),
                                        (int)(item.Margin.Bottom * scaleFactor.Height));
                // overwrite Paint event
                item.Paint += Item_Paint;
            }
        }

        /// <summary>
        /// Exceptions from drawing are published so a paint failure does not propagate out of the
        /// Paint event.
        /// </summary>
        private void Item_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                DrawItem(sender, e);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, $"{nameof(Item_Paint)}");
            }
        }

        private void DrawItem(object sender, PaintEventArgs e)
        {
            // Separators get a white fill and a one-pixel line across their vertical middle. The
            // line is black at alpha 0x33, so it appears light gray.
            ToolStripSeparator separator = sender as ToolStripSeparator;
            if (null != separator)
            {
                // background paint
                e.Graphics.FillRectangle(Brushes.White, e.ClipRectangle);
                // line center
                int middle = (separator.Height) / 2;
                // draw line
                using (Pen pen = new Pen(Color.FromArgb(0x33, Color.Black)))
                {
                    e.Graphics.DrawLine(pen, new Point(0, middle), new Point(separator.Width, middle));
                }
                return;
            }
            // Items that are neither separators nor menu items return without drawing anything
            // more.
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (null == item)
            {
                return;
            }
            Color bgColor = Color.White;
            if (item.Selected)
            {
                bgColor = Color.FromArgb(0xdb, 0xe1, 0xfc);
            }
            // paint background
            using (Brush solidBgBrush = new SolidBrush(bgColor))
            {
                e.Graphics.FillRectangle(solidBgBrush, e.ClipRectangle);
            }

            // if not set Image, then draw checkmark
            int w = SystemInformation.SmallIconSize.Height;    // for icon, checkmark
            // The icon column is 37/16 of the small icon height. With 16-pixel icons the column is
            // 37 pixels wide, and an image or checkmark starts (37 - 16) / 2 = 10 pixels in.
            int iconAreaW = (37 * w) / 16;   // icon area width
            int left_check = iconAreaW; // icon area end, and text start position
            // Text starts after the icon column when the item has an image or checkmarks are on,
            // even if the item is unchecked. With checkmarks off and no image, text starts half an
            // icon in, which is 8 pixels at a 16-pixel icon size.
            if (null != item.Image)
            {
                e.Graphics.DrawImageUnscaled(item.Image, new Rectangle((iconAreaW - w) / 2, (item.Height - w) / 2, item.Image.Width, item.Image.Height));
            }
            else
            {
                if (ShowCheckmark)
                {
                    if (item.Checked)
                    {
                        // Draws the highlight checkmark for a selected item. The rectangle's size
                        // is taken from the normal checkmark icon.
                        e.Graphics.DrawIconUnstretched(item.Selected ? _iconCheckmarkHighlight : _iconCheckmark, new Rectangle((iconAreaW - w) / 2, ((item.Height - w) / 2), _iconCheckmark.Width, _iconCheckmark.Height));
                    }
                }
                else
                {
                    left_check = (w / 2);
                }
            }

            // set format
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            {
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.None;
                // Show draws an ampersand mnemonic as an underlined letter instead of literal
                // text.
                format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;

                // gray
                using (Brush fontBrush = new SolidBrush(Color.FromArgb(0xff * 8 / 10, Color.Black)))
                {
                    e.Graphics.DrawString(item.Text, item.Font, fontBrush, new RectangleF((float)left_check, 0, (float)item.Width - left_check, item.Height), format);
                }
            }
            return;

        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposedValue = false; // 偵測多餘的呼叫

        /// <summary>
        /// Releases the icons only once, and only when called through Dispose; the class defines no
        /// finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _iconCheckmark?.Dispose();
                    _iconCheckmarkHighlight?.Dispose();
                }

                disposedValue = true;
            }
        }
        #endregion
    }
}
