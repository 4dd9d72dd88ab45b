using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using Microsoft.Win32;
using OfficeStandIn;
using weldaVo.Common.Properties;
using Xunit;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher.Tests
{
    /// <summary>Saving documents as PDF or XPS with each host's export options, and the options UIs that keep them.</summary>
    public class ExportTests : IDisposable
    {
        private const string ExportKey = @"Software\weldaVo\Work\10.0\Client\Office\ExportAsFixedFormat";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));

        public ExportTests()
        {
            Directory.CreateDirectory(_root);
            Registry.CurrentUser.DeleteSubKeyTree(ExportKey, false);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(ExportKey, false);
            Directory.Delete(_root, true);
        }

        private string NewFile(string name, string content)
        {
            string path = Path.Combine(_root, name);
            File.WriteAllText(path, content);
            return path;
        }

        private string Out(string name) => Path.Combine(_root, "out", name);

        private static string Head(string path) => Encoding.ASCII.GetString(File.ReadAllBytes(path).Take(4).ToArray());

        private static int Pages(string pdf) => int.Parse(System.Text.RegularExpressions.Regex.Match(File.ReadAllText(pdf), @"/Type /Pages .*?/Count (\d+)").Groups[1].Value);

        [Fact]
        public void WordExportsAsTheOutputNameSaysWithItsSavedOptions()
        {
            var word = new WordApplication();
            var doc = word.Documents.Open(NewFile("memo.docx", "Hello\nWorld"));

            Assert.True(BaseOfficeAppPatcher.SaveAsFixedFormatDocument(word, doc, new ExportWordParameters { OutputFileName = Out("memo.xps") }));
            Assert.Equal("PK\u0003\u0004", Head(Out("memo.xps")));
            Assert.True(BaseOfficeAppPatcher.SaveAsFixedFormatDocument(word, null, new FixedFormatOptions { OutputFileName = Out("memo.pdf") }));
            Assert.Equal("%PDF", Head(Out("memo.pdf")));
            Assert.False(BaseOfficeAppPatcher.SaveAsFixedFormatDocument(word, doc, new FixedFormatOptions()));
            Assert.False(BaseOfficeAppPatcher.SaveAsFixedFormatDocument(new object(), doc, new FixedFormatOptions { OutputFileName = Out("none.pdf") }));
        }

        [Fact]
        public void ExcelVisioAndProjectExportTheirActiveDocument()
        {
            var excel = new ExcelApplication();
            excel.Workbooks.Open(NewFile("book.xlsx", "1 2 3"));
            var visio = new VisioApplication();
            visio.Documents.Open(NewFile("plan.vsdx", "boxes"));
            var project = new ProjectApplication();
            project.Projects.Open(NewFile("plan.mpp", "tasks"));

            Assert.True(BaseOfficeAppPatcher.SaveAsFixedFormatDocument(excel, null, new FixedFormatOptions { OutputFileName = Out("book.pdf") }));
            Assert.True(BaseOfficeAppPatcher.SaveAsFixedFormatDocument(visio, null, new FixedFormatOptions { OutputFileName = Out("plan.xps") }));
            Assert.True(BaseOfficeAppPatcher.SaveAsFixedFormatDocument(project, null, new FixedFormatOptions { OutputFileName = Out("tasks.pdf") }));
            Assert.Equal("PK\u0003\u0004", Head(Out("plan.xps")));
        }

        [Fact]
        public void PowerPointOptionsChosenInTheFormAreUsedByLaterExports()
        {
            var ppt = new PowerPointApplication();
            var pres = ppt.Presentations.Open(NewFile("deck.pptx", "<document><slide><text>One</text></slide><slide><text>Two</text></slide><slide><text>Three</text></slide></document>"));
            Assert.True(BaseOfficeAppPatcher.SaveAsFixedFormatDocument(ppt, pres, new FixedFormatOptions { OutputFileName = Out("slides.pdf") }));
            Assert.Equal(3, Pages(Out("slides.pdf")));

            using (var form = (Form)BaseOfficeAppPatcher.GetExportOptionsControl(ppt))
            {
                form.Show();
                var iso = (CheckBox)form.Controls.Find("checkBoxISO", true).Single();
                var properties = (CheckBox)form.Controls.Find("checkBoxDocumentProperties", true).Single();
                iso.Checked = true;
                Assert.True(properties.Checked);
                Assert.False(properties.Enabled);
                ((ComboBox)form.Controls.Find("comboBoxPublishWhat", true).Single()).SelectedItem = LocalizableResources.PP_PUBLISH_OUTLINEOVERVIEW;
                ((IExportOptionsControl)form).OnOk();
            }

            Assert.True(BaseOfficeAppPatcher.SaveAsFixedFormatDocument(ppt, pres, new FixedFormatOptions { OutputFileName = Out("outline.pdf") }));
            Assert.Equal(1, Pages(Out("outline.pdf")));
            var saved = new ExportPowerPointParameters();
            saved.Load();
            Assert.True(saved.UseISO19005_1);
        }

        [Fact]
        public void ASavedSelectionRangeIsTakenOnlyWhileSlidesAreSelected()
        {
            var ppt = new PowerPointApplication();
            var pres = ppt.Presentations.Open(NewFile("deck.pptx", "<document><slide><text>One</text></slide><slide><text>Two</text></slide><slide><text>Three</text></slide></document>"));
            new ExportPowerPointParameters { RangeType = Microsoft.Office.Interop.PowerPoint.PpPrintRangeType.ppPrintSelection }.Persist();

            using (var form = (Form)BaseOfficeAppPatcher.GetExportOptionsControl(ppt))
            {
                form.Show();
                ((IExportOptionsControl)form).OnOk();
            }
            Assert.True(BaseOfficeAppPatcher.SaveAsFixedFormatDocument(ppt, pres, new FixedFormatOptions { OutputFileName = Out("all.pdf") }));
            Assert.Equal(3, Pages(Out("all.pdf")));

            new ExportPowerPointParameters { RangeType = Microsoft.Office.Interop.PowerPoint.PpPrintRangeType.ppPrintSelection }.Persist();
            ((PowerPointWindow)ppt.ActiveWindow).Select(2);
            using (var form = (Form)BaseOfficeAppPatcher.GetExportOptionsControl(ppt))
            {
                form.Show();
                ((IExportOptionsControl)form).OnOk();
            }
            Assert.True(BaseOfficeAppPatcher.SaveAsFixedFormatDocument(ppt, pres, new FixedFormatOptions { OutputFileName = Out("selected.pdf") }));
            Assert.Equal(1, Pages(Out("selected.pdf")));
        }

        [Fact]
        public void WordOptionsChosenInTheControlAreKept()
        {
            using (var control = (UserControl)BaseOfficeAppPatcher.GetExportOptionsControl(new WordApplication()))
            {
                ((CheckBox)control.Controls.Cast<Control>().Single(c => c.Text.StartsWith("ISO"))).Checked = true;
                ((RadioButton)control.Controls.Cast<Control>().Single(c => c.Text.Contains("screen"))).Checked = true;
                ((IExportOptionsControl)control).OnOk();
            }
            var saved = new ExportWordParameters();
            saved.Load();
            Assert.True(saved.UseISO19005_1);
            Assert.Equal(Com.weldaVo.iwAddinObjects.OptimizeFor.SCREEN, saved.ExportOptimizeFor);
            Assert.Null(BaseOfficeAppPatcher.GetExportOptionsControl(new ExcelApplication()));
        }
    }
}
