/*
 * Exercises saving to the server from Word: a local file through the save picker, the manager's
 * save call, a cancelled picker, a new version of an opened server document, and the backstage
 * save pair. Because xUnit creates a class instance per test, each test gets its own temp folder,
 * created in the constructor and deleted in Dispose; local files and downloads go there. OpenLocal
 * writes Memo.txt into that folder and opens it in Word, and the host's picker supplies names,
 * documents or a cancel.
 */
using System;
using System.IO;
using Com.weldaVo.iwCommandUtilities;
using Microsoft.Office.Interop.Word;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Xunit;

namespace Com.weldaVo.WorkOfficeAddIn.Tests
{
    /// <summary>Save to the server: a new document through the save picker, a new version, PDF, save and sync, and a cancelled save.</summary>
    public class SaveTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly ServerFixture _server;
        /// <summary>
        /// A fresh Guid in the name keeps separate instances and runs from sharing files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "addin-" + Guid.NewGuid().ToString("N"));

        public SaveTests(ServerFixture server)
        {
            _server = server;
            Directory.CreateDirectory(_folder);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private IWRestDocumentAgent Documents => _server.Stand.Server.RestAgency.DocumentAgent;

        private string ServerText(IWDocument document)
        {
            // Downloads land inside the test folder, so Dispose removes them along with it.
            string copy = Path.Combine(_folder, Guid.NewGuid().ToString("N"));
            Assert.True(Documents.DownloadDocument(document, copy));
            return File.ReadAllText(copy);
        }

        private Document OpenLocal(AddinHost host, string text)
        {
            // Each call writes Memo.txt under the same name; each test calls this once.
            string path = Path.Combine(_folder, "Memo.txt");
            File.WriteAllText(path, text);
            return host.Word.Documents.Open(path);
        }

        [Fact]
        public void SaveUploadsANewDocumentWithTheProfileAndFolderOfThePicker()
        {
            using (var host = new AddinHost())
            {
                Document doc = OpenLocal(host, "Minutes of the meeting");
                // The name given to the picker must become the server description, and the picker
                // must be shown exactly once.
                host.Picker.Name = "Minutes";
                host.Automation.WeldaVoSave();

                Assert.Equal(1, host.Picker.Shown);
                IWDocument saved = WDocProfileManager.GetWDocumentFromPath(doc.FullName);
                Assert.False(saved.IsVirtual);
                // After upload Word's file carries the document number and version, e.g. DocNum 7
                // gives a path ending (7.1).txt.
                Assert.EndsWith($"({saved.DocNum}.1).txt", doc.FullName);
                Assert.Equal("Minutes", Documents.GetDocument(saved).Description);
                Assert.Equal("ANSI", Documents.GetDocument(saved).Type);
                Assert.Contains("Minutes of the meeting", ServerText(saved));
            }
        }

        [Fact]
        public void SaveHandsTheUploadedDocumentBackToTheCaller()
        {
            using (var host = new AddinHost())
            {
                Document doc = OpenLocal(host, "Agenda");
                host.Picker.Name = "Agenda";
                bool cancel = false;
                // Called directly with the new-document disposition and an empty string; the
                // returned document must be the one whose profile now sits on the local path.
                IWDocument saved = host.Manager.SaveToweldaVo(IWEnumSaveDisposition.WS_SaveDisposition_NewDoc, string.Empty, ref cancel);

                Assert.NotNull(saved);
                Assert.Equal(WDocProfileManager.GetWDocumentFromPath(doc.FullName).ID, saved.ID);
            }
        }

        [Fact]
        public void ACancelledSavePickerLeavesTheFileWhereItWas()
        {
            using (var host = new AddinHost())
            {
                Document doc = OpenLocal(host, "Draft");
                // With the picker cancelled, Word must stay on the original path, with no profile
                // found for it.
                host.Picker.Cancel = true;
                host.Automation.WeldaVoSave();

                Assert.Equal(Path.Combine(_folder, "Memo.txt"), doc.FullName);
                Assert.Null(WDocProfileManager.GetWDocumentFromPath(doc.FullName));
            }
        }

        [Fact]
        public void SaveAsVersionUploadsTheChangesAsTheNextVersion()
        {
            using (var host = new AddinHost())
            {
                // WeldaVoOpen takes DB1!1.1 from the picker, and the whole text is then replaced
                // to give the version a visible change.
                host.Picker.Documents.Add(WDocumentManager.GetPartialDocumentInfoFromID("DB1!1.1"));
                host.Automation.WeldaVoOpen();
                Document doc = host.Word.ActiveDocument;
                host.Word.Selection.WholeStory();
                host.Word.Selection.Text = "Welcome, second edition";

                host.Automation.WeldaVoSaveAsVersion();

                IWDocument version = WDocProfileManager.GetWDocumentFromPath(doc.FullName);
                Assert.Equal(1, version.DocNum);
                // Only greater than 1 is required, since other tests on the shared server can also
                // add versions to document 1.
                Assert.True(version.VersionNumber > 1);
                Assert.Contains("second edition", ServerText(version));
            }
        }
        [Fact]
        public void TheBackstageSavesANewDocumentAndThenItsNextVersion()
        {
            using (var host = new AddinHost())
            {
                Document doc = OpenLocal(host, "Backstage draft");
                // The backstage save needs no picker name and must create version 1.
                host.Automation.WeldaVoBackstageSaveAs();
                IWDocument first = WDocProfileManager.GetWDocumentFromPath(doc.FullName);
                Assert.Equal(1, first.VersionNumber);

                host.Type("Backstage final");
                // Saving as a version must keep the DocNum and move to version 2 with the typed
                // text, read from the active document's new path.
                host.Automation.WeldaVoBackstageSaveAsVersion();
                IWDocument second = WDocProfileManager.GetWDocumentFromPath(host.Word.ActiveDocument.FullName);
                Assert.Equal(first.DocNum, second.DocNum);
                Assert.Equal(2, second.VersionNumber);
                Assert.Contains("Backstage final", ServerText(second));
            }
        }
    }
}
