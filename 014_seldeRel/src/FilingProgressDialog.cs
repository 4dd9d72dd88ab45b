/*
 * Borderless, always-on-top progress strip that shows filing status text. It can be dragged by its
 * label and hidden through its "X" label. Dragging is driven by the three label mouse handlers,
 * which share m_bDrag. Closing sets m_bClose, which stops further UpdateProgress calls and is
 * exposed as UserClosed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace seldeRel
{
    public partial class FilingProgressDialog : Form
    {
        public FilingProgressDialog(dalveMex.RECT oRect)
        {
            m_oRect = oRect;
            InitializeComponent();
            // Places the form 20 pixels in from the bottom-right corner of the given rectangle.
            // With Right 1920, Bottom 1080 and a 390 by 51 form, it lands at (1510, 1009).
            this.Location = new Point(m_oRect.Right - (this.Width + 20), m_oRect.Bottom - (this.Height + 20));
            this.Text = weldaVo.Common.Properties.LocalizableResources.FilingProgressTitle;
            this.m_idFilingText.MouseDown += new MouseEventHandler(m_idFilingText_MouseDown);
            this.m_idFilingText.MouseUp += new MouseEventHandler(m_idFilingText_MouseUp);
            this.m_idFilingText.MouseMove += new MouseEventHandler(m_idFilingText_MouseMove);
        }

        /// <summary>
        /// mouse drag event, moving the progress dialog by draging.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_idFilingText_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // e.X and e.Y are relative to the label, so each move shifts the form by the
                // cursor's offset inside the label while the button is held.
                if ((sender == this.m_idFilingText) && m_bDrag)
                {
                    Point p = this.Location;
                    p.X += e.X;
                    p.Y += e.Y;

                    this.Location = p;
                }
            }
            catch (Exception) { }
        }

        private void m_idFilingText_MouseDown(object sender, MouseEventArgs e)
        {
            m_bDrag = true;
        }

        private void m_idFilingText_MouseUp(object sender, MouseEventArgs e)
        {
            m_bDrag = false;
        }

        private void FilingProgressDialog_BackColorChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// update display filing progress.
        /// </summary>
        /// <param name="str"></param>
        internal void UpdateProgress(string str)
        {
            // Once the user has closed the strip, updates are dropped.
            if (m_bClose)
                return;

            // Pending messages are pumped before Invoke, which runs the label update on the UI
            // thread and waits for it to finish.
            Application.DoEvents();
            this.Invoke((MethodInvoker)delegate
            {
                // Running on the UI thread
                this.m_idFilingText.Text = str;
            });
        }

        private System.Drawing.Bitmap MakeTransparentBitmap(System.Drawing.Bitmap b, System.Drawing.Color c)
        {
            Bitmap oBitmap = new Bitmap(b);
            oBitmap.MakeTransparent(c);
            return oBitmap;
        }

        /// <summary>
        /// close dialog event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_idClose_Click(object sender, EventArgs e)
        {
            try
            {
                // The form is hidden rather than closed or disposed.
                m_bClose = true;
                this.Visible = false;
            }
            catch (Exception) { }
        }

        public bool UserClosed { get { return m_bClose; } }
    }
}
