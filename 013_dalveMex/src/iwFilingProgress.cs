/*
 * Shows a borderless, top-most filing progress popup with a titled stage icon, a status line, a
 * loader picture and a Close label. Callers get an instance from CreateInstance and call
 * Initialize with an anchor point to set the text, position and images. They then show the form
 * and change it through Caption, ProgressInfo, UpdateProgress and SetImage. CloseForm marks the
 * form closed, after which UpdateProgress does nothing. Dispose releases the components container
 * and the current picture-box and title images.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using weldaVo.CloudUtility.iwFilePicker;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace dalveMex
{
    /// <summary>
    /// Description of FilingProgress.
    /// </summary>
    public partial class iwFilingProgress : Form, IfiwFilingProgress, IfiwForm
    {
        private bool m_bClosed = false;
        private Point m_oPoint;
        private bool bDisposed = false;

        public static IfiwFilingProgress CreateInstance()
        {
            // A plugin implementation from the loader takes precedence; the built-in form is
            // created only when the loader returns null.
            return WUIPluginLoader.Load<IfiwFilingProgress>() ?? new iwFilingProgress();
        }

        public iwFilingProgress()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
        }

        public void Initialize(Point oPoint)
        {
            m_idClose.Text = LocalizableResources.IDS_FILINGPROGRESS_CLOSE;
            m_idClose.AccessibleName = m_idClose.Text;
            m_idClose.AccessibleRole = AccessibleRole.StaticText;
            m_idClose.IsAccessible = true;

            this.m_oPoint = oPoint;
            // Places the form's bottom-right corner 20 pixels above and to the left of the anchor.
            // At the designer size of 470 by 79, an anchor at (1000, 800) gives a location of
            // (510, 701).
            this.Location = new Point(this.m_oPoint.X - (this.Width + 20), this.m_oPoint.Y - (this.Height + 20));

            // The Icon is disposed once converted, because ToBitmap returns a separate Bitmap that
            // stays on the title until it is replaced or released in Dispose.
            using (Icon icon = new Icon(Properties.Resources.FilingProgressCollecting, SystemInformation.IconSize))
            {
                Bitmap bitmap = icon.ToBitmap();
                bitmap.MakeTransparent();
                m_idTitle.Image = bitmap;
            }

            // A new Bitmap is built from the resource, and it is this instance that Dispose later
            // releases.
            m_idPictureBox.Image = new Bitmap(Properties.Resources.FilingProgress_loader_16);
            this.TopMost = true;
        }

        public void Initialize(Point oPoint, string sClose)
        {
            // An empty or null sClose keeps the localized Close text set by the first overload.
            Initialize(oPoint);
            if (string.IsNullOrEmpty(sClose))
                return;
            m_idClose.Text = sClose;
        }

        public string Caption
        {
            get { return m_idTitle.Text; }
            set
            {
                m_idTitle.Text = value;
                m_idTitle.AccessibleName = value;
                m_idTitle.AccessibleRole = AccessibleRole.StaticText;
                m_idTitle.IsAccessible = true;
            }
        }

        public string ProgressInfo
        {
            get { return m_idText1.Text; }
            set
            {
                m_idText1.Text = value;
                m_idText1.AccessibleName = value;
                m_idText1.AccessibleRole = AccessibleRole.StaticText;
                m_idText1.IsAccessible = true;

                // when announcing title mentions its title and posted message.
                m_idTitle.AccessibleName = string.Format("{0} {1} ", m_idTitle.Text, value);
            }
        }

        public bool IsClosed
        {
            get { return m_bClosed; }
        }

        public void UpdateProgress(string str)
        {
            // Once CloseForm has set m_bClosed, updates are dropped, so no Invoke is attempted on
            // a closed form.
            if (!m_bClosed)
            {
                // Only the label text is marshalled to the form's thread. DoEvents then pumps
                // pending messages so the new text paints even while the caller's work holds the
                // message loop.
                this.Invoke(new MethodInvoker(delegate { m_idText1.Text = str; }));
                m_idText1.AccessibleName = str;
                Application.DoEvents();
            }
        }

        public void SetLocation(Point pt)
        {
            Location = pt;
        }

        public int FormWidth
        {
            get { return this.Width; }
        }

        public int FormHeight
        {
            get { return this.Height; }
        }

        public void SetFormImage(int nIconIndex)
        {
            // The integer is cast straight to FilingProgress_Images, and a value that matches no
            // case clears the title icon.
            SetImage((FilingProgress_Images)nIconIndex);
        }

        public void ShowControl()
        {
            this.Show();
        }

        public DialogResult ShowForm()
        {
            return ShowDialog();
        }

        public DialogResult ShowForm(IWin32Window owner)
        {
            return ShowDialog(owner);
        }

        public void CloseForm()
        {
            // The flag is set first, so IsClosed and UpdateProgress treat the form as closed
            // before it is hidden and closed.
            m_bClosed = true;
            this.Visible = false;
            this.Close();
        }

        public void DisposeForm()
        {
            Dispose();
        }

        void m_idClose_Click(object sender, EventArgs e)
        {
            // Exceptions from closing are swallowed so a click on Close never raises an error out
            // of the event handler.
            try
            {
                CloseForm();
            }
            catch (Exception) { }
        }

        public void SetImage(FilingProgress_Images nIconIndex)
        {
            try
            {
                Bitmap bitmap = null;
                switch (nIconIndex)
                {
                    case FilingProgress_Images.FilingProgressCollecting:
                        bitmap = new Icon(Properties.Resources.FilingProgressCollecting, SystemInformation.IconSize).ToBitmap();
                        break;

                    case FilingProgress_Images.FilingProgressUpload:
                        bitmap = new Icon(Properties.Resources.FilingProgressUpload, SystemInformation.IconSize).ToBitmap();
                        break;

                    case FilingProgress_Images.FilingProgressFiling:
                        bitmap = new Icon(Properties.Resources.FilingProgressFiling, SystemInformation.IconSize).ToBitmap();
                        break;

                    case FilingProgress_Images.FilingProgressCreatingTasks:
                        bitmap = new Icon(Properties.Resources.FilingProgressCreatingTasks, SystemInformation.IconSize).ToBitmap();
                        break;

                    case FilingProgress_Images.FilingProgressComplete_Grey:
                        bitmap = new Icon(Properties.Resources.FilingProgressComplete_Grey, SystemInformation.IconSize).ToBitmap();
                        break;

                    case FilingProgress_Images.FilingProgressComplete_White:
                        bitmap = new Icon(Properties.Resources.FilingProgressComplete_White, SystemInformation.IconSize).ToBitmap();
                        break;
                }

                if (bitmap != null)
                {
                    bitmap.MakeTransparent();
                    m_idTitle.Image = bitmap;
                }
                else
                {
                    // An unmatched value leaves the title without an icon rather than keeping the
                    // previous one.
                    m_idTitle.Image = null;
                }
            }
            catch (Exception) { }
        }

        protected override void Dispose(bool disposing)
        {
            // bDisposed stops the components and images from being released twice when Dispose is
            // called repeatedly, while base.Dispose still runs on every call.
            if (disposing && !this.bDisposed)
            {
                SafeDispose(components);
                SafeDispose(m_idPictureBox?.Image);
                SafeDispose(m_idTitle?.Image);
                this.bDisposed = true;
            }
            base.Dispose(disposing);
        }

        private void SafeDispose(IDisposable obj)
        {
            // Errors from a single Dispose are swallowed so one failing resource does not stop the
            // remaining ones from being released.
            try
            {
                if (obj != null)
                {
                    obj.Dispose();
                }
            }
            catch { }
        }
    }
}
