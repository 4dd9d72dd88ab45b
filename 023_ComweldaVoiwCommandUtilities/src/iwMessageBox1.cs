/*
 * Builds a modal dialog from a view model. The private constructor lays out every label and button
 * once, and CreateInstance is the only way to get an instance. ShowForm shows the dialog against
 * an owner and returns the DialogResult of the button that closed it. DisposeForm then frees the
 * form; ShowDialog only hides it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// A message box built from a MessageBoxViewModel: the message in bold, then the details and
    /// the advice, with an OK button when the model asks for one and a cancel button.
    /// </summary>
    public class iwMessageBox1
    {
        private readonly Form _form;

        private iwMessageBox1(MessageBoxViewModel viewModel)
        {
            // AutoSize with GrowAndShrink lets the dialog size itself to the wrapped labels and
            // the buttons.
            _form = new Form { FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterParent, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(12) };
            var text = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
            // A maximum height of 0 leaves the height open, so the text wraps at 420 pixels and
            // grows downwards.
            var message = new Label { Text = viewModel.Message, AutoSize = true, MaximumSize = new Size(420, 0) };
            message.Font = new Font(message.Font, FontStyle.Bold);
            text.Controls.Add(message);
            text.Controls.Add(new Label { Text = viewModel.Details, AutoSize = true, MaximumSize = new Size(420, 0) });
            text.Controls.Add(new Label { Text = viewModel.AdditionalInformation, AutoSize = true, MaximumSize = new Size(420, 0) });
            var buttons = new FlowLayoutPanel { AutoSize = true };
            if (viewModel.ShowOkButton)
            {
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(ok);
                // AcceptButton makes Enter click OK, but only when the model asks for the OK
                // button.
                _form.AcceptButton = ok;
            }
            // The cancel button is always added. Its Cancel result closes the modal dialog, and as
            // CancelButton it also answers Escape.
            var cancel = new Button { Text = viewModel.CancelButtonText, DialogResult = DialogResult.Cancel, AutoSize = true };
            buttons.Controls.Add(cancel);
            _form.CancelButton = cancel;
            text.Controls.Add(buttons);
            _form.Controls.Add(text);
        }

        public static iwMessageBox1 CreateInstance(MessageBoxViewModel viewModel)
        {
            return new iwMessageBox1(viewModel);
        }

        public DialogResult ShowForm(IWin32Window owner)
        {
            // Blocks until a button with a DialogResult, Escape or the close box ends the dialog.
            return _form.ShowDialog(owner);
        }

        public void DisposeForm()
        {
            _form.Dispose();
        }
    }
}
