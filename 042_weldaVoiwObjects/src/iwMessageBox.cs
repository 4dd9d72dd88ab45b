using System.Drawing;
using System.Windows.Forms;

namespace weldaVo.iwObjects
{
    /// <summary>The client's message boxes: a WinForms message box, or a Yes/No box with a "do not ask again" check box.</summary>
    public static class iwMessageBox
    {
        public static DialogResult Show(string text, string caption)
            => MessageBox.Show(text, caption);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            => MessageBox.Show(text, caption, buttons, icon);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            => MessageBox.Show(text, caption, buttons, icon, defaultButton);

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            => MessageBox.Show(owner, text, caption, buttons, icon);

        /// <summary>
        /// Asks a Yes/No question with a check box (e.g. "Do not ask me again"), whose state comes
        /// in and goes back through isChecked. Yes or No; closing the box counts as No.
        /// </summary>
        public static DialogResult Show(string text, string caption, string checkBoxText, string yesText, string noText, ref bool isChecked)
        {
            using (var form = new Form { Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(12) })
            {
                var message = new Label { Text = text, AutoSize = true, MaximumSize = new Size(420, 0), Location = new Point(12, 12) };
                var check = new CheckBox { Text = checkBoxText, Checked = isChecked, AutoSize = true };
                var yes = new Button { Text = yesText, DialogResult = DialogResult.Yes };
                var no = new Button { Text = noText, DialogResult = DialogResult.No };
                form.Controls.Add(message);
                form.PerformLayout();
                check.Location = new Point(12, message.Bottom + 16);
                yes.Location = new Point(12, check.Bottom + 16);
                no.Location = new Point(yes.Right + 8, yes.Top);
                form.Controls.AddRange(new Control[] { check, yes, no });
                form.AcceptButton = yes;
                form.CancelButton = no;
                DialogResult result = form.ShowDialog();
                isChecked = check.Checked;
                return result == DialogResult.Yes ? DialogResult.Yes : DialogResult.No;
            }
        }
    }
}
