/*
 * Runs real Office hosts through OfficeHostRun, pressing ribbon and backstage controls by id
 * against the shared test server. DialogCloser's captions are checked empty where a test requires
 * that no dialog appeared. The tests cover a Word compare of two versions, backstage labels and
 * screentips, and the properties pane keeping its page after a backstage show and hide in Word and
 * Excel. They also cover save as new version in Project and from the backstage, the work-offline
 * toggle keeping a save from signing in, and the add-in inventory file written at load.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.WorkOfficeAddIn;
using Com.weldaVo.WorkOfficeAddIn.Patcher.Tests;
using OfficeHost;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeHosts.Tests
{
    /// <summary>Ribbon, backstage and connection commands as the user presses them in the hosts.</summary>
    public partial class OfficeHostTests
    {
        /// <summary>
        /// Casts because the run's active document arrives here as object, then joins every
        /// paragraph's text.
        /// </summary>
        private static string Text(object doc) => string.Concat(((Word.Document)doc).Paragraphs.Cast<Word.Paragraph>().Select(p => p.Range.Text));

        [Fact]
        public void WordRibbonCompareMarksUpThePreviousVersion()
        {
            using (var dialogs = new DialogCloser())
            using (var run = new OfficeHostRun("word") { ChosenDocument = _server.NewDocument("Compared in Word", "First version") })
            {
                run.Load();
                // Opens the chosen document, types and saves version 2, whose name is kept for the
                // check after the compare.
                run.Press("weldaVo.WorkSiteOpen");
                run.Type("Second version");
                run.Press("weldaVo.WorkSiteSaveAsVersion");
                string second = run.ActiveDocumentName;

                // Compare runs against the previous version and leaves the current one active,
                // with deleted text marked [- -] and inserted text [+ +].
                run.Press("weldaVo.WorkSiteCompareDocuments");
                Assert.Equal(second, run.ActiveDocumentName);
                Assert.Contains("[-First version-]", Text(run.ActiveDocument));
                Assert.Contains("[+Second version+]", Text(run.ActiveDocument));
                Assert.Empty(dialogs.Captions);
            }
        }

        [Fact]
        public void TheBackstageTabGroupAndButtonsShowTheirLabels()
        {
            using (var run = new OfficeHostRun("word"))
            {
                run.Load();
                // Pressing with a callback name returns that callback's result for the control,
                // here the label of each backstage element in order.
                string[] ids = { "weldaVo.BSTabWorkSite", "weldaVo.BSGroupWorkSite", "weldaVo.BSWorkSiteOpen", "weldaVo.BSWorkSiteSave", "weldaVo.BSWorkSiteSaveAsVersion" };
                Assert.Equal(new[] { "weldaVo", "Open and Save", "Open", "Save", "Save as New Version" }, ids.Select(id => run.Press(id, "getLabel")));
                Assert.Equal("Save as New Version", run.Press("weldaVo.BSWorkSiteSaveAsVersion", "getScreentip"));
            }
        }

        [Theory]
        [InlineData("word")]
        [InlineData("excel")]
        public void ThePropertiesPaneKeepsTheDocumentsPageAfterTheBackstageIsShownAndHidden(string host)
        {
            using (var dialogs = new DialogCloser())
            using (var run = new OfficeHostRun(host) { ChosenDocument = _server.NewDocument("Pane memo " + host, "Draft") })
            using (var web = new WebClient())
            {
                run.Load();
                run.Press("weldaVo.WorkSiteOpen");
                run.Press("weldaVo.EditProfile");
                // Shows and hides the backstage while the properties pane is open, after which the
                // pane must still point at the document page.
                run.Press("backstage", "onShow");
                run.Press("backstage", "onHide");

                // The pane URL is fetched with the server token in X-Auth-Token, and its heading
                // must be the document's name.
                web.Headers.Add("X-Auth-Token", _server.Stand.Server.Token.ToString());
                // Single requires exactly one task pane hosting a DocWebControl.
                Assert.Contains($"<h1>Pane memo {host}</h1>", web.DownloadString(run.TaskPanes.Select(p => p.Control).OfType<DocWebControl>().Single().Url));
                Assert.Empty(dialogs.Captions);
            }
        }

        [Fact]
        public void ProjectSaveAsNewVersionShowsNoBox()
        {
            using (var dialogs = new DialogCloser())
            using (var run = new OfficeHostRun("project") { ChosenDocument = _server.NewDocument("Plan", "First plan") })
            {
                run.Load();
                run.Press("weldaVo.WorkSiteOpen");
                // Saving as a new version in Project adds a second version and shows no dialog.
                run.Press("weldaVo.WorkSiteSaveAsVersion");
                Assert.Equal(2, Versions(run.ChosenDocument).Length);
                Assert.Empty(dialogs.Captions);
            }
        }

        [Fact]
        public void TheBackstageButtonsOpenAndSaveAsVersionOnce()
        {
            using (var dialogs = new DialogCloser())
            using (var run = new OfficeHostRun("word") { ChosenDocument = _server.NewDocument("Backstage memo", "Draft") })
            {
                run.Load();
                // The backstage open takes the chosen document, and the later backstage save
                // leaves exactly two versions.
                run.Press("weldaVo.BSWorkSiteOpen");
                Assert.StartsWith("Backstage memo", Path.GetFileName(run.ActiveDocumentName));

                run.Type("Final");
                run.Press("weldaVo.BSWorkSiteSaveAsVersion");
                Assert.Equal(2, Versions(run.ChosenDocument).Length);
                Assert.Empty(dialogs.Captions);
            }
        }

        [Fact]
        public void AfterWorkOfflineASaveDoesNotSignInUntilTheUserConnects()
        {
            using (new DialogCloser())
            using (var run = new OfficeHostRun("word") { ChosenDocument = _server.NewDocument("Offline memo", "Draft") })
            {
                run.Load();
                run.Press("weldaVo.WorkSiteOpen");
                // The first press disconnects the preferred server, a save while offline does not
                // reconnect it, and pressing the same control again connects.
                run.Press("weldaVo.WorkOffline");
                Assert.False(WServerMgr.Instance.PreferredServer.Connected);

                run.Type("Written offline");
                run.Press("weldaVo.WorkSiteSaveAsVersion");
                Assert.False(WServerMgr.Instance.PreferredServer.Connected);

                run.Press("weldaVo.WorkOffline");
                Assert.True(WServerMgr.Instance.PreferredServer.Connected);
            }
        }

        [Fact]
        public void TheHostWritesTheAddInInventoryUnderTheLocalApplicationData()
        {
            // Deletes any earlier inventory so the check passes only if this load writes it.
            string inventory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "weldaVo", "Work", "Cache", "winword-addin-config.json");
            if (File.Exists(inventory))
                File.Delete(inventory);
            using (var run = new OfficeHostRun("word"))
            {
                run.Load();
                // The inventory may appear after Load returns, so the test waits up to ten seconds
                // for the file and up to ten more for it to name the Word VSTO add-in's progId.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(inventory), 10000));
                Assert.True(SpinWait.SpinUntil(() => File.ReadAllText(inventory).Contains("\"progId\": \"weldaVo.WordVstoAddIn.15\""), 10000));
            }
        }
    }
}
