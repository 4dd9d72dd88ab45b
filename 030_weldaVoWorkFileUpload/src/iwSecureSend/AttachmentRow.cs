/*
 * Builds one row of controls for an attachment and switches it between pending, uploading,
 * uploaded and failed. Every state goes through Show, which sets the bar, the state text and which
 * of the try-again and copy-link links are visible. The owner wires the clicks of the four public
 * links itself.
 */
using System;
using System.Windows.Forms;

namespace iwSecureSend
{
    /// <summary>
    /// One attachment of the secure-send panel: its name (a link that opens it in the web UI),
    /// size, upload progress and state, and the remove, try-again and copy-link actions.
    /// </summary>
    internal class AttachmentRow : FlowLayoutPanel
    {
        internal readonly LinkLabel FileName = new LinkLabel { AutoSize = true };
        internal readonly LinkLabel TryAgain = new LinkLabel { AutoSize = true, Text = SecureSendRes.TryAgain, Visible = false };
        internal readonly LinkLabel CopyLink = new LinkLabel { AutoSize = true, Text = SecureSendRes.CopyLink, Visible = false };
        internal readonly LinkLabel Remove = new LinkLabel { AutoSize = true, Text = SecureSendRes.Remove };
        readonly ProgressBar progress = new ProgressBar { Width = 100, Height = 14 };
        readonly Label state = new Label { AutoSize = true };

        public AttachmentRow(string fileName, long fileSize)
        {
            AutoSize = true;
            // With wrapping off, all seven controls stay on one line, and AutoSize lets the row
            // grow to their combined width.
            WrapContents = false;
            FileName.Text = fileName;
            // Sizes under 1 MiB show as whole KB rounded up, so 1500 bytes gives 1.46, shown as "2
            // KB", and 0 bytes gives "0 KB". Larger sizes show MB to one decimal, so 1572864 bytes
            // gives "1.5 MB".
            var size = new Label { AutoSize = true, Text = fileSize < 1024 * 1024 ? $"{Math.Ceiling(fileSize / 1024.0)} KB" : $"{Math.Round(fileSize / 1048576.0, 1)} MB" };
            Controls.AddRange(new Control[] { FileName, size, progress, state, TryAgain, CopyLink, Remove });
            Pending();
        }

        public void Pending() => Show(0, SecureSendRes.Pending, false, false);

        /// <summary>
        /// Only the bar's value is clamped to 0–100, because ProgressBar.Value throws outside its
        /// default range. The text is formatted with the raw percent, so 120 fills the bar but
        /// still shows 120.
        /// </summary>
        public void Uploading(int percent) => Show(Math.Max(0, Math.Min(100, percent)), string.Format(SecureSendRes.Uploading, percent), false, false);

        public void Uploaded() => Show(100, SecureSendRes.Uploaded, false, true);

        /// <summary>
        /// The bar keeps the value it had reached, so the row shows how far the upload got before
        /// it failed.
        /// </summary>
        public void Failed() => Show(progress.Value, SecureSendRes.Failed, true, false);

        void Show(int percent, string text, bool canRetry, bool canCopy)
        {
            progress.Value = percent;
            state.Text = text;
            TryAgain.Visible = canRetry;
            CopyLink.Visible = canCopy;
        }
    }
}
