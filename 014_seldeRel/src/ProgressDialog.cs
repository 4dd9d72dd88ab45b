using weldaVo.IWInterfaces;
using dalveMex;
using System;
using System.Windows.Forms;
using static dalveMex.UnManagedMethods;

namespace seldeRel
{
    /// <summary>
    /// Wrapper class for all progress dialog methods. 
    /// </summary>
    public class ProgressDialog : IProgressDialog, IDisposable
    {
        /// <summary>
        /// Null until Show creates the dialog and set back to null when it is closed, so every use
        /// must check it first.
        /// </summary>
        private IfiwFilingProgress m_oProgressDialog;

        private bool bDisposed = false;

        /// <summary>
        /// constructor 
        /// </summary>
        private ProgressDialog()
        {
        }

        /// <summary>
        /// Get the instance of ProgressDialog
        /// </summary>
        /// <returns></returns>
        public static ProgressDialog GetInstance()
        {
            // Each call returns a new wrapper, so callers that want one dialog for a whole filing
            // run must keep this instance.
            return new ProgressDialog();
        }

        /// <summary>
        /// This function shows the progress dialog on the screen.
        /// </summary>
        /// <param name="parentWindow" >parent window handle for which the progress dialog will be displayed</param>
        /// <param name="sCaption" >caption to displayed on progress dialog header</param>
        /// <param name="nIconIndex" >iventory item index for the icon to displayed on the progress header</param>
        public ProgressDialog Show(IntPtr parentWindow, String sCaption, dalveMex.FilingProgress_Images nIconIndex)
        {
            RECT oWindowRect = new RECT();
            // The parent's screen rectangle places the dialog near the parent's bottom-right
            // corner.
            GetWindowRect(parentWindow, ref oWindowRect);
            // The dialog is created only once; later calls just change the icon and caption of the
            // dialog already shown.
            if (m_oProgressDialog == null)
            {
                m_oProgressDialog = dalveMex.iwFilingProgress.CreateInstance();
                this.bDisposed = false;
                m_oProgressDialog.Initialize(new System.Drawing.Point(oWindowRect.Right, oWindowRect.Bottom));
                m_oProgressDialog.ShowControl();
                // Places the dialog 20 pixels in from the parent's right and bottom edges, for
                // example Right 1000 and FormWidth 300 gives X 680.
                m_oProgressDialog.SetLocation(new System.Drawing.Point((oWindowRect.Right - (m_oProgressDialog.FormWidth + 20)), (oWindowRect.Bottom - (m_oProgressDialog.FormHeight + 20))));
            }

            m_oProgressDialog.SetFormImage((int)nIconIndex);
            m_oProgressDialog.Caption = sCaption;
            return this;
        }
        /// <summary>
        /// Overloded method to Update progress dialog's progress bar and text
        /// </summary>
        /// <param name="nIndex"> the position (index) to be displayed up to. </param>
        /// <param name="nCount">the maximum value of the message count.</param>
        public void UpdateProgressDialog(int nIndex, int nCount)
        {
            // The text is built even when no dialog is shown; with no dialog the call does
            // nothing.
            string sProgressText = string.Format(weldaVo.Common.Properties.LocalizableResources.txtFilingProgressInfo, nIndex, nCount);
            if (m_oProgressDialog != null)
                m_oProgressDialog.UpdateProgress(sProgressText);

        }

        /// <summary>
        /// Check whether the progress dialog is closed or not
        /// </summary>
        public bool IsClosed
        {
            get
            {
                // Throws if Show has not been called or the dialog has already been closed,
                // because the field is null then.
                return m_oProgressDialog.IsClosed;
            }
        }

        private void CloseProgressDialog()
        {
            if (m_oProgressDialog != null)
            {
                // Completion caption and cabinet icon are set just before the form closes.
                m_oProgressDialog.Caption = weldaVo.Common.Properties.LocalizableResources.txtFilingCompleted;
                m_oProgressDialog.SetFormImage((int)dalveMex.FilingProgress_Images.FilingProgressComplete_Grey);
                m_oProgressDialog.CloseForm();
                m_oProgressDialog.DisposeForm();
                // Clearing the field lets a later Show on this wrapper build a new dialog.
                m_oProgressDialog = null;
            }
        }

        /// <summary>
        /// This method closes the existing Progress Dialog if one exists. 
        /// </summary>
        public void Close()
        {
            // Close and Dispose share one path, so after either one the other does nothing.
            Dispose(true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            if (!this.bDisposed && bDisposing)
            {
                try
                {
                    // Failures while closing are ignored so that disposing never throws, and the
                    // wrapper is still marked disposed.
                    CloseProgressDialog();
                }
                catch { }
                this.bDisposed = true;
            }
        }
    }
}
