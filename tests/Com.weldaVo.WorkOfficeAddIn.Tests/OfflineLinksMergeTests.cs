/*
 * Covers add-in behaviour that spans several commands or sessions: reopening a stale local copy
 * after another version appears, offering leftover local edits at start-up, OLE links between
 * server documents, mail merge with a server data source, and the written inventory of COM
 * add-ins. All tests share the ServerFixture's server. Latest sorts a document's versions to pick
 * the newest, and Text flattens a Word document for Contains checks. The inventory test swaps the
 * process-wide LocalAppData variable and restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.IWAddinInterfaces;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Work.Integration.Objects;
using Xunit;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Com.weldaVo.WorkOfficeAddIn.Tests
{
    /// <summary>Co-authoring conflicts, offline documents, OLE links, mail merge and the add-in inventory.</summary>
    public class OfflineLinksMergeTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public OfflineLinksMergeTests(ServerFixture server)
        {
            _server = server;
        }

        private IWRestDocumentAgent Documents => _server.Stand.Server.RestAgency.DocumentAgent;

        private IWDocument OnServer(string id) => Documents.GetDocument(WDocumentManager.GetPartialDocumentInfoFromID(id));

        /// <summary>
        /// Versions fetched with 0 are ordered by VersionNumber descending, so First returns the
        /// newest: with versions 1 and 2 it yields 2.
        /// </summary>
        private IWDocument Latest(string id) => Documents.GetDocumentVersions(OnServer(id), 0).OrderByDescending(v => v.VersionNumber).First();

        private static string Text(Document doc) => string.Concat(doc.Paragraphs.Cast<Paragraph>().Select(p => p.Range.Text));

        [Fact]
        public void AnUnchangedCopyOfAVersionOthersFollowedOpensAsTheLatestVersion()
        {
            using (var host = new AddinHost())
            {
                // Called before any open, so the plain Word open later in the test runs through
                // the add-in's open handling.
                host.JoinDocumentOpen();
                string id = _server.NewDocument("Shared", "Draft one");
                Document old = host.Open(id);
                string oldPath = old.FullName;
                old.Close(false);
                // Later: the fetch's request context has expired.
                WDocProfileManager.WriteRequestProfileCtx(WDocProfileManager.GetWDocumentFromPath(oldPath), DateTime.Now.AddMinutes(-1), true);

                // A second version is uploaded straight through the agent, outside the host, with
                // the text Draft two.
                string next = Path.GetTempFileName();
                File.WriteAllText(next, "Draft two");
                Assert.NotNull(Documents.CreateNewVersion(OnServer(id), next, null, false));
                File.Delete(next);

                // Reopening the stale path must leave exactly one document in Word: version 2 with
                // the new text, checked out, in place of the old copy.
                host.Word.Documents.Open(oldPath);
                Document current = Assert.Single(host.Word.Documents.Cast<Document>());
                Assert.Contains(".2)", current.FullName);
                Assert.Contains("Draft two", Text(current));
                Assert.True(Latest(id).IsCheckedOut);
            }
        }

        [Fact]
        public void ChangesLeftInALocalCopyAreOfferedAtStartUpAndSyncedFromThePane()
        {
            // Created before either host because both sessions must work on the same document.
            string id = _server.NewDocument("Offline", "At the office");
            // The first session saves an edit and closes the Word document without calling the
            // close handler, so the changed local copy is left behind when the host is disposed.
            using (var host = new AddinHost())
            {
                Document doc = host.Open(id);
                host.Type("On the train");
                doc.Save();
                doc.Close(false);
            }

            using (var host = new AddinHost())
            {
                // Word is made visible before StartUp, and start-up must then show the offline
                // pane with a list entry containing the id.
                host.Word.Visible = true;
                host.StartUp();
                Assert.True(host.OfflinePaneShown);
                CustomTaskPane pane = host.TaskPanes.Cast<CustomTaskPane>().Single();
                var list = (ListBox)pane.Control.Controls["OfflineDocuments"];
                Assert.Contains(list.Items.Cast<string>(), item => item.Contains(id));

                // Sync must check the edit in as version 2, release the document, and drop it from
                // the list, which is looked up again from the pane.
                Click(pane.Control.Controls["Sync"]);
                IWDocument latest = Latest(id);
                Assert.Equal(2, latest.VersionNumber);
                Assert.False(OnServer(id).IsCheckedOut);
                list = (ListBox)pane.Control.Controls["OfflineDocuments"];
                Assert.DoesNotContain(list.Items.Cast<string>(), item => item.Contains(id));
            }
        }

        /// <summary>
        /// Invokes Control's protected OnClick by reflection, so the button's Click handlers run
        /// without a window or mouse input.
        /// </summary>
        private static void Click(Control button)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void ALinkToAnotherServerDocumentMarksTheDocumentAndCallsForTheLinksBanner()
        {
            using (var host = new AddinHost())
            {
                Document source = host.Open(_server.NewDocument("Figures", "42"));
                Document doc = host.Open(_server.NewDocument("Report", "See the figures"));
                var handler = (WOleLinkDocument)WOfficeDocumentFactory.CreateOleLinkHandlerByNativeObjects(doc, host.Word);
                // The second server document's local path is added as a link inside the report.
                Assert.True(handler.AddLocalLink(source.FullName, false));

                // Every fired command id is collected, so the assertion can require the banner
                // command alone and exactly once.
                var fired = new List<string>();
                host.Manager.OnCommandFired += (sender, e) => fired.Add(e.CommandID);
                host.Manager.HandleOleLinksOnOpen(host.Manager.GetOrAddWAddinFile(doc, doc.FullName));
                Assert.Equal(new[] { "weldaVo.LinksToFilesBanner" }, fired);
                // The linking document's profile must also carry content type 5.
                Assert.Equal("5", WDocProfileManager.GetWDocumentFromPath(doc.FullName).content_type);
            }
        }

        [Fact]
        public void MailMergeStartsOnTheActiveDocumentWithAServerDataSource()
        {
            using (var host = new AddinHost())
            {
                Document letter = host.Open(_server.NewDocument("Letter", "Dear client"));
                // Starting the merge must turn the open letter into a form-letter main document.
                host.Automation.SelectMailMergeStartingDocument();
                Assert.Equal(WdMailMergeMainDocType.wdFormLetters, letter.MailMerge.MainDocumentType);

                // The data source is a new server document with rows separated by \r; the picker
                // is cleared so only that document is chosen.
                string sourceId = _server.NewDocument("Clients", "Name\rAnn\rBob");
                host.Picker.Documents.Clear();
                host.Picker.Documents.Add(WDocumentManager.GetPartialDocumentInfoFromID(sourceId));
                host.Automation.SelectMailMergeDataSource();
                // Word's DataSource.Name is a local path, and its profile must map back to the
                // source id with the file present on disk.
                string dataSource = letter.MailMerge.DataSource.Name;
                Assert.Equal(sourceId, WDocProfileManager.GetWDocumentFromPath(dataSource).ID);
                Assert.True(File.Exists(dataSource));
            }
        }

        [Fact]
        public void TheAddInInventoryIsWrittenAndRewrittenWhenItChanges()
        {
            // LocalAppData is pointed at a unique temp folder and restored in finally; that folder
            // and the checker's cache folder are both deleted afterwards.
            string saved = Environment.GetEnvironmentVariable("LocalAppData");
            string folder = Path.Combine(Path.GetTempPath(), "addin-inventory-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("LocalAppData", folder);
            try
            {
                using (var host = new AddinHost())
                {
                    ((OfficeStandIn.AddInList)host.Word.COMAddIns).Add(new OfficeStandIn.AddIn("weldaVo.WorkWord", "weldaVo Work for Word", "{1}"));
                    // The first check must write winword-addin-config.json naming the add-in.
                    ConfigurationChecker.VerifyAddInList("winword", host.Word.COMAddIns);
                    string file = Path.Combine(ConfigurationChecker.CacheFolder, "winword-addin-config.json");
                    Assert.Contains("weldaVo.WorkWord", File.ReadAllText(file));

                    ((OfficeStandIn.AddInList)host.Word.COMAddIns).Add(new OfficeStandIn.AddIn("Other.Addin", "Another add-in", "{2}"));
                    // After a second add-in is added, checking again must rewrite the same file to
                    // include it.
                    ConfigurationChecker.VerifyAddInList("winword", host.Word.COMAddIns);
                    Assert.Contains("Other.Addin", File.ReadAllText(file));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("LocalAppData", saved);
                // Each directory is checked first because Directory.Delete throws when the folder
                // is missing.
                if (Directory.Exists(ConfigurationChecker.CacheFolder))
                {
                    Directory.Delete(ConfigurationChecker.CacheFolder, true);
                }
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
