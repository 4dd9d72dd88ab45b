/*
 * Drives the add-in's document commands through an AddinHost against the shared ServerFixture,
 * then checks the result both in the Word document and on the server. Every test opens its host in
 * a using block, so the host is disposed even when an assertion throws. Server state is read back
 * through the REST document agent: OnServer resolves an id to its server record, and ServerText
 * downloads that record's content. Tests either call automation commands or call the manager's
 * handlers directly, passing cancel and status by ref where the handler reports through them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Com.weldaVo.iwAddinExtension;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.IWAddinInterfaces;
using Microsoft.Office.Interop.Word;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Xunit;

namespace Com.weldaVo.WorkOfficeAddIn.Tests
{
    /// <summary>The jobs on an open server document: PDF, save and sync, close, compare, insert, links, panes, caption, print.</summary>
    public class DocumentJobsTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// xUnit's class fixture gives every test in this class one shared instance, so documents
        /// created by one test stay on the same server for the rest.
        /// </summary>
        private readonly ServerFixture _server;

        public DocumentJobsTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Read from the fixture's stand on each access instead of being cached in a field.
        /// </summary>
        private IWRestDocumentAgent Documents => _server.Stand.Server.RestAgency.DocumentAgent;

        /// <summary>
        /// Turns the id into partial document info and asks the agent for the server record; tests
        /// call it after a command to read flags such as IsCheckedOut.
        /// </summary>
        private IWDocument OnServer(string id) => Documents.GetDocument(WDocumentManager.GetPartialDocumentInfoFromID(id));

        private string ServerText(IWDocument document)
        {
            // GetTempFileName creates a unique empty file that the download writes over, so
            // concurrent calls never share a path.
            string copy = Path.GetTempFileName();
            Assert.True(Documents.DownloadDocument(document, copy));
            string text = File.ReadAllText(copy);
            File.Delete(copy);
            return text;
        }

        [Fact]
        public void SaveAsPdfStoresTheExportBesideItsDocumentUnlessTheOptionsAreCancelled()
        {
            using (var host = new AddinHost())
            {
                host.Open("DB1!3.1");
                // An empty filter lists the recent documents, and their count is the baseline for
                // the cancelled export.
                int before = Documents.GetRecentDocuments(new System.Collections.Generic.Dictionary<string, object>()).Length;
                // With the UI visible the command raises exactly one dialog, and the unchanged
                // recent-documents count shows no export reached the server on that path.
                host.Automation.WeldaVoSaveAsFixedFormat();
                Assert.Single(host.Dialogs.Captions);
                Assert.Equal(before, Documents.GetRecentDocuments(new System.Collections.Generic.Dictionary<string, object>()).Length);

                // Hiding the UI skips the dialog, so this run exports: the newest recent document
                // must be a pdf whose Parent_ID is DB1!2, while Word still has the .docx open.
                host.UIVisible = false;
                host.Automation.WeldaVoSaveAsFixedFormat();
                IWDocument pdf = Documents.GetRecentDocuments(new System.Collections.Generic.Dictionary<string, object>()).First();
                Assert.Equal("pdf", pdf.DocExtension);
                Assert.Equal("DB1!2", pdf.Parent_ID);
                Assert.Contains(".docx", host.Word.ActiveDocument.FullName);
            }
        }

        [Fact]
        public void SaveAndSyncPutsTheChangesOnTheServerAndKeepsTheCheckOut()
        {
            using (var host = new AddinHost())
            {
                // A fresh document per test keeps this checkout from affecting other tests on the
                // shared server.
                string id = _server.NewDocument("Sync", "Before");
                host.Open(id);
                host.Type("Synced text");
                // Sync must upload the typed text and leave the document checked out, unlike the
                // close handler, which checks it in.
                host.Automation.SavenSyncToweldaVo();

                IWDocument current = OnServer(id);
                Assert.True(current.IsCheckedOut);
                Assert.Contains("Synced text", ServerText(current));
            }
        }

        [Fact]
        public void CloseChecksInChangesAsANewVersionAndReleasesAnUnchangedCopy()
        {
            using (var host = new AddinHost())
            {
                Document changed = host.Open("DB1!3.1");
                host.Type("Closing terms");
                // Saving puts the typed text in the local file the close handler reads; the path
                // is kept before Close because the Document object can't be used afterwards.
                changed.Save();
                string path = changed.FullName;
                changed.Close(false);
                bool cancel = false;
                var status = IWCommandExecuteStatus.None;
                // The handler is called directly with a null first argument and reports through
                // the ref status, which must be Completed for a changed file.
                Assert.True(host.Manager.HandleFileClose(null, path, ref cancel, ref status));
                Assert.Equal(IWCommandExecuteStatus.Completed, status);
                // Versions fetched with 0 are sorted by VersionNumber descending, so First picks
                // the newest, e.g. version 2 over version 1; it must hold the new text and be
                // checked in.
                IWDocument latest = Documents.GetDocumentVersions(OnServer("DB1!3.1"), 0).OrderByDescending(v => v.VersionNumber).First();
                Assert.Contains("Closing terms", ServerText(latest));
                Assert.False(latest.IsCheckedOut);

                // The same cancel and status variables are reused; for a file closed without edits
                // the status must come back NotChanged and the server copy must be released.
                Document unchanged = host.Open("DB1!1.1");
                path = unchanged.FullName;
                unchanged.Close(false);
                Assert.True(host.Manager.HandleFileClose(null, path, ref cancel, ref status));
                Assert.Equal(IWCommandExecuteStatus.NotChanged, status);
                Assert.False(OnServer("DB1!1.1").IsCheckedOut);
            }
        }

        [Fact]
        public void AReadOnlyOpenIsNotCheckedOutAndItsCloseChangesNothing()
        {
            using (var host = new AddinHost())
            {
                // The operation is passed by ref; starting from IW_ATTEMPT_READONLY, the opened
                // file must be read-only on disk and not checked out on the server.
                var op = IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY;
                bool cancel = false;
                string id = _server.NewDocument("ReadOnly", "Look only");
                IWAddinFiles files = host.Manager.OpenFromWorkSite(new WContextItems(), id, false, ref op, ref cancel);
                // The returned collection's first item gives the local path that the close handler
                // needs later.
                string path = files.ItemByIndex(0).FullName;
                Assert.True(FileUtil.IsReadOnly(path));
                Assert.False(OnServer(id).IsCheckedOut);

                // Closing without saving and passing the path to the close handler must report
                // NotChanged.
                host.Word.ActiveDocument.Close(false);
                var status = IWCommandExecuteStatus.None;
                Assert.True(host.Manager.HandleFileClose(null, path, ref cancel, ref status));
                Assert.Equal(IWCommandExecuteStatus.NotChanged, status);
            }
        }

        [Fact]
        public void CompareAndCombineFetchThePreviousVersionForTheHost()
        {
            using (var host = new AddinHost())
            {
                host.Open(_server.NewDocument("Compared", "First version"));
                host.Type("Second version");
                // Saving as a version gives the document a second version for compare and combine
                // to work against.
                host.Automation.WeldaVoSaveAsVersion();
                host.UIVisible = false;

                Document second = host.Word.ActiveDocument;
                // Compare must keep the same document active and mark the text inline, [-...-] for
                // what was removed and [+...+] for what was added.
                host.Automation.WeldaVoCompareDocuments();
                Assert.Same(second, host.Word.ActiveDocument);
                Assert.Contains("[-First version-]", Text(second));
                Assert.Contains("[+Second version+]", Text(second));

                // Typing again gives combine a change; the combined result becomes the active
                // document, its path contains .2), and it holds both texts with no [+ marker left.
                host.Type("Second version");
                host.Automation.WeldaVoCompareAndCombineDocuments();
                Document combined = host.Word.ActiveDocument;
                Assert.Contains(".2)", combined.FullName);
                Assert.Contains("First version", Text(combined));
                Assert.Contains("Second version", Text(combined));
                Assert.DoesNotContain("[+", Text(combined));
            }
        }

        /// <summary>
        /// Joins each paragraph's Range.Text, which keeps Word's paragraph marks, so checks use
        /// Contains instead of equality.
        /// </summary>
        private static string Text(Document doc) => string.Concat(doc.Paragraphs.Cast<Paragraph>().Select(p => p.Range.Text));

        [Fact]
        public void InsertFileLinkFooterFieldAndPictureWriteIntoTheActiveDocument()
        {
            using (var host = new AddinHost())
            {
                Document doc = host.Open("DB1!1.1");
                // The picker is cleared so only DB1!3.1 is offered to the insert-file command,
                // whose inserted text must contain terms.
                host.Picker.Documents.Clear();
                host.Picker.Documents.Add(WDocumentManager.GetPartialDocumentInfoFromID("DB1!3.1"));
                host.Automation.WeldaVoWorkSiteFile();
                Assert.Contains("terms", string.Concat(doc.Paragraphs.Cast<Paragraph>().Select(p => p.Range.Text)));

                host.Automation.WeldaVoInsertLink();
                Assert.Equal(1, doc.Hyperlinks.Count);

                host.Automation.WeldaVoInsertPicture();
                Assert.Equal(1, doc.InlineShapes.Count);

                host.Automation.InsertFooter();
                // Sections and Footers are 1-based Word collections; the first section's primary
                // footer must show the id written as DB1/1.1.
                string footer = doc.Sections[1].Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.Text;
                Assert.Contains("DB1/1.1", footer);

                // The field control's content must list the author field before that field is
                // inserted.
                Assert.Contains("weldaVo.Field.imProfileAuthor", host.Manager.GetWControlContent("weldaVo.WorkSiteInsertField"));
                // A common option with iwFirmID is added to the shared option set only for the
                // insert and removed in finally, so it doesn't leak into later tests.
                var common = new WOption("common");
                common.OptionNameValueCollection.Add("iwFirmID", "Firm");
                var options = (WOptions)WServerMgr.Instance.Options;
                options.Add(common);
                try
                {
                    host.Automation.InsertField("weldaVo.Field.imProfileAuthor");
                }
                finally
                {
                    options.Remove("common");
                }
                // The inserted author field must show up in the same footer as ALICE.
                Assert.Contains("ALICE", doc.Sections[1].Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.Text);
            }
        }

        [Fact]
        public void CopyAndSendLinkCarryTheDocumentsLink()
        {
            using (var host = new AddinHost())
            {
                host.Open("DB1!1.1");
                string copied = null;
                // Replacing the clipboard setter captures the text without touching the system
                // clipboard; the link must use the iwl: scheme and carry num=1.
                WAddinCopyLink.SetClipboardText = text => copied = text;
                host.Automation.WeldaVoCopyLink();
                Assert.Contains("iwl:", copied);
                Assert.Contains("num=1", copied);

                string draft = null;
                // The process starter is swapped for one that records the file name and starts
                // nothing, then restored in finally; that recorded draft file must carry num=1.
                var start = VelveMexProcess.StartWithStartInfo;
                VelveMexProcess.StartWithStartInfo = info => { draft = info.FileName; return null; };
                try
                {
                    host.Automation.WeldaVoSendLink();
                }
                finally
                {
                    VelveMexProcess.StartWithStartInfo = start;
                }
                Assert.Contains("num=1", File.ReadAllText(draft));
            }
        }

        [Fact]
        public void ThePropertiesPaneShowsTheServerPageOfTheActiveDocument()
        {
            using (var host = new AddinHost())
            {
                host.Open("DB1!1.1");
                host.Automation.Properties();
                Assert.True(host.Automation.IsTaskPaneVisible(EOfficeTaskPane.eTaskPaneProperty));
                // The pane's HTML must point at the active document's profile page.
                Assert.Contains("documents/DB1!1.1/profile", host.Automation.GetWeldaVoPaneHTML());
                using (var web = new WebClient())
                {
                    // The pane control's URL is fetched outside the add-in with the server token
                    // in an X-Auth-Token header, and the page must contain the Welcome heading.
                    web.Headers.Add("X-Auth-Token", _server.Stand.Server.Token.ToString());
                    Assert.Contains("<h1>Welcome</h1>", web.DownloadString(((DocWebControl)host.GetCustomTaskPane("weldaVo.EditProfile").Control).Url));
                }

                // Hiding the pane must be reflected by the same visibility query that reported it
                // shown.
                host.Automation.HideTaskPane(EOfficeTaskPane.eTaskPaneProperty);
                Assert.False(host.Automation.IsTaskPaneVisible(EOfficeTaskPane.eTaskPaneProperty));
            }
        }

        [Fact]
        public void CaptionAndPrintAuditDescribeTheDocument()
        {
            using (var host = new AddinHost())
            {
                Document doc = host.Open("DB1!1.1");
                string caption = host.Manager.GetFileCaption(doc.FullName, doc, false);
                // StartsWith allows any suffix after the expected Welcome #1v1 [Checked out]
                // prefix.
                Assert.StartsWith("Welcome #1v1 [Checked out]", caption);

                // FilePrintOut takes the add-in file wrapper, fetched or created for this
                // document, and the value 3, and must return 0.
                IWAddinFile file = host.Manager.GetOrAddWAddinFile(doc, doc.FullName);
                Assert.Equal(0, host.Manager.FilePrintOut(file, 3));
            }
        }
    }
}
