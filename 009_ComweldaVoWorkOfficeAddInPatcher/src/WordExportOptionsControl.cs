/*
 * A Windows Forms panel that edits an ExportWordParameters object with radio buttons and check
 * boxes. The constructor calls Load on the parameters and copies their values into the controls.
 * OnOk copies the controls back and calls Persist, so nothing chosen is kept unless OnOk is
 * called.
 */
using System.Drawing;
using System.Windows.Forms;
using Com.weldaVo.iwAddinObjects;
using Microsoft.Office.Interop.Word;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>
    /// Word's PDF/XPS export options: optimization, what to include and the PDF options. It shows
    /// the saved options of its parameters; OnOk keeps the chosen ones.
    /// </summary>
    public class WordExportOptionsControl : UserControl, IExportOptionsControl
    {
        /// <summary>
        /// Both radio buttons sit directly in this control, so WinForms treats them as one
        /// exclusive pair.
        /// </summary>
        private readonly RadioButton _print = new RadioButton { Text = "Optimize for printing", Location = new Point(8, 8), AutoSize = true };
        private readonly RadioButton _screen = new RadioButton { Text = "Optimize for screen", Location = new Point(8, 32), AutoSize = true };
        private readonly CheckBox _properties = new CheckBox { Text = "Document properties", Location = new Point(8, 64), AutoSize = true };
        private readonly CheckBox _structureTags = new CheckBox { Text = "Document structure tags for accessibility", Location = new Point(8, 88), AutoSize = true };
        /// <summary>
        /// This is only a yes or no choice, while Word has more bookmark modes than that.
        /// </summary>
        private readonly CheckBox _bookmarks = new CheckBox { Text = "Create bookmarks using headings", Location = new Point(8, 112), AutoSize = true };
        private readonly CheckBox _iso = new CheckBox { Text = "ISO 19005-1 compliant (PDF/A)", Location = new Point(8, 144), AutoSize = true };
        private readonly CheckBox _bitmapText = new CheckBox { Text = "Bitmap text when fonts may not be embedded", Location = new Point(8, 168), AutoSize = true };

        public WordExportOptionsControl(ExportWordParameters exportParameters)
        {
            ExportParameters = exportParameters;
            Size = new Size(320, 196);
            Controls.AddRange(new Control[] { _print, _screen, _properties, _structureTags, _bookmarks, _iso, _bitmapText });
            // Load runs before any control reads the parameters, so the controls show what Load
            // leaves in them.
            exportParameters.Load();
            _print.Checked = exportParameters.ExportOptimizeFor == OptimizeFor.Print;
            // This is set explicitly so that exactly one of the pair is checked, even when the
            // option is not Print.
            _screen.Checked = !_print.Checked;
            _properties.Checked = exportParameters.IncludeDocProps;
            _structureTags.Checked = exportParameters.DocStructureTags;
            // Any mode other than none shows as checked. For example, wdExportCreateWordBookmarks
            // is checked here, and OnOk then writes it back as heading bookmarks.
            _bookmarks.Checked = exportParameters.CreateBookmarks != WdExportCreateBookmarks.wdExportCreateNoBookmarks;
            _iso.Checked = exportParameters.UseISO19005_1;
            _bitmapText.Checked = exportParameters.BitmapMissingFonts;
        }

        public ExportWordParameters ExportParameters { get; }

        public void OnOk()
        {
            // Any choice other than printing is saved as SCREEN.
            ExportParameters.ExportOptimizeFor = _print.Checked ? OptimizeFor.Print : OptimizeFor.SCREEN;
            ExportParameters.IncludeDocProps = _properties.Checked;
            ExportParameters.DocStructureTags = _structureTags.Checked;
            ExportParameters.CreateBookmarks = _bookmarks.Checked ? WdExportCreateBookmarks.wdExportCreateHeadingBookmarks : WdExportCreateBookmarks.wdExportCreateNoBookmarks;
            ExportParameters.UseISO19005_1 = _iso.Checked;
            ExportParameters.BitmapMissingFonts = _bitmapText.Checked;
            // Persist runs after every field is set, so the saved options match the whole form.
            ExportParameters.Persist();
        }
    }
}
