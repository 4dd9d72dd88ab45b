using System.Drawing;
using System.Windows.Forms;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// Save as PDF (ribbon "weldaVo.WorkSiteSaveAsFixedFormatDoc"): the host's export options are
    /// asked for (when dialogs are allowed), then the export is saved to the server as a new
    /// document in the folder of the document it was made from (or the one the caller gives),
    /// related to that document.
    /// </summary>
    public class WAddinSaveAsFixedFormatDoc : WAddinSaveFileMgr, IWAddinSaveAsFixedFormatDocument, IWAddinCloseFile
    {
        public string FileExtension => ".pdf";

        protected override string TargetExtension => FileExtension;

        public string FileName { get; set; }

        IWAddinFile IWAddinCloseFile.ReturnWDocument
        {
            get => ReturnWDocument;
            set => ReturnWDocument = value;
        }

        public FixedFormatDialogResult ShowFixedFormatDialog(IWAddinFile addinFile, string fileCaption, object officeDocument)
        {
            if (ContextItems.ObjectByName("DestinationObject") == null && addinFile?.WDocument?.Parent_ID is string folder && !string.IsNullOrEmpty(folder))
            {
                ContextItems.Add("DestinationObject", folder);
            }
            if (IsUIVisible && BaseOfficeAppPatcher.GetExportOptionsControl(ApplicationObject) is IExportOptionsControl options)
            {
                if (!AskOptions(options, fileCaption))
                {
                    ContextItems.RemoveByName("DestinationObject");
                    return new FixedFormatDialogCancelResult();
                }
            }
            return new FixedFormatDialogAffirmativeResult(new WFixedFormatParams());
        }

        /// <summary>The host's options in a dialog; false when the user cancelled.</summary>
        private static bool AskOptions(IExportOptionsControl options, string caption)
        {
            if (options is Form form)
            {
                return form.ShowDialog() == DialogResult.OK;
            }
            using (var dialog = new Form { Text = caption, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, AutoSize = true, MinimizeBox = false, MaximizeBox = false })
            {
                var control = (Control)options;
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(8, control.Bottom + 8) };
                var cancel = new Button { Text = LocalizableResources.labelCancel, DialogResult = DialogResult.Cancel, Location = new Point(ok.Right + 8, ok.Top) };
                dialog.Controls.AddRange(new[] { control, ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                options.OnOk();
                return true;
            }
        }
    }
}
