/*
 * Shows a question beside an attention icon. The OK button and the cancel label raise
 * ButtonOKClicked and ButtonCancelClicked, and the Show...Buttons methods relabel them as Yes/No
 * or Retry/Cancel.
 */
using System;

namespace weldaVo.iwAgent
{
    /// <summary>A question in the panel (layout and texts from iwAgentRes) with its two answers.</summary>
    public class UserControlMessageBox : LocalizableUserControlMessageBox, IViewUserControlMessageBox
    {
        public UserControlMessageBox()
        {
            pictureBoxIcon.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Attention);
            buttonOK.Click += (sender, e) => ButtonOKClicked?.Invoke(this, EventArgs.Empty);
            labelCancel.Click += (sender, e) => ButtonCancelClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The control itself, for the panel to display or remove.
        /// </summary>
        public object Object => this;

        public event EventHandler ButtonOKClicked;
        public event EventHandler ButtonCancelClicked;

        public void SetMessage(string s) => Ui(() => labelText.Text = s);

        public void ShowYesNoButtons() => Ui(() =>
        {
            buttonOK.Text = "Yes";
            labelCancel.Text = "No";
        });

        public void ShowRetryCancelButtons() => Ui(() =>
        {
            buttonOK.Text = "Retry";
            labelCancel.Text = "Cancel";
        });

        /// <summary>
        /// From another thread, once the handle exists, the action runs on the UI thread through
        /// Invoke; otherwise it runs directly, which includes the case before the handle is
        /// created.
        /// </summary>
        private void Ui(Action action)
        {
            if (IsHandleCreated && InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
