/*
 * Drives each host add-in through OfficeHostRun against the server that ServerFixture starts. A
 * test uploads a document of its own, loads the add-in, presses ribbon controls by id, types,
 * saves and closes, then reads versions and check-out state back through the server's document
 * agent. Through IClassFixture, xUnit shares one ServerFixture, and so one server, across every
 * test in the class, which is why each test uploads its own document. DialogCloser records the
 * caption of each dialog shown, so a test can assert that none appeared or that exactly one did.
 */
using System;
using System.IO;
using System.Linq;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.iwCommandUtilities.Tests;
using Com.weldaVo.WorkOfficeAddIn.Patcher.Tests;
using Microsoft.Office.Core;
using OfficeHost;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Work.Tools;
using Xunit;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace OfficeHosts.Tests
{
    /// <summary>The stand-in server, signed in as ALICE and the preferred server, for the hosts.</summary>
    public sealed class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            Stand = new WorkServerStandIn();
            // Making this the preferred server points the add-ins' server lookups at it.
            WServerMgr.Instance.SetPreferredServer(Stand.Server);
        }

        public WorkServerStandIn Stand { get; }

        /// <summary>
        /// Versions uses this agent to read a document's versions straight from the server.
        /// </summary>
        public IWRestDocumentAgent Documents => Stand.Server.RestAgency.DocumentAgent;

        /// <summary>A new document (in the seed's folder DB1!2) with the text; its id. (An add-in signs out when its host shuts down.)</summary>
        public string NewDocument(string name, string text)
        {
            // Every upload signs in again first, because the fixture outlives each test's host
            // run.
            Stand.Server.AutoLogin(out _, out _, true);
            string file = Path.Combine(Path.GetTempPath(), name + ".txt");
            File.WriteAllText(file, text);
            var profile = new WDocument { Description = name, Database = "DB1", Class = "DOC", Type = "ANSI", DocExtension = "txt" };
            string json = null;
            ((WeldaVo.Server.Rest.Service.iClientV2)Stand.Server.RestService).UploadFileToFolder(new WFolder { ID = "DB1!2", Database = "DB1" }, file,
                profile, IWEnumFileLockOption.iwFileUnlock, null, out IWDocument document, ref json);
            File.Delete(file);
            // Tests keep this id in ChosenDocument; the temp text file is already gone, but the
            // server keeps its content.
            return document.ID;
        }

        public void Dispose() => Stand.Dispose();
    }

    /// <summary>Each host add-in in its stand-in host, driven as Office drives it (the host example's path).</summary>
    public partial class OfficeHostTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public OfficeHostTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// The id is turned into a partial document, then into the full document, and only then
        /// into its version list.
        /// </summary>
        private IWDocument[] Versions(string id) =>
            _server.Documents.GetDocumentVersions(_server.Documents.GetDocument(WDocumentManager.GetPartialDocumentInfoFromID(id)), 0);

        [Theory]
        [InlineData("word")]
        [InlineData("excel")]
        [InlineData("powerpoint")]
        [InlineData("visio")]
        [InlineData("project")]
        public void TheHostLoadsItsRibbonOpensFromTheServerAndChecksInWhatWasSavedOnClose(string host)
        {
            using (var dialogs = new DialogCloser())
            using (var run = new OfficeHostRun(host) { ChosenDocument = _server.NewDocument("Memo " + host, "First draft") })
            {
                // Load must come before any Press. The getLabel callback of the tab gives back its
                // label.
                run.Load();
                Assert.Equal("weldaVo", run.Press("weldaVo.TabWorkSite", "getLabel"));

                run.Press("weldaVo.WorkSiteOpen");
                run.Idle(300);
                Assert.StartsWith("Memo " + host, Path.GetFileName(run.ActiveDocumentName));
                // Opening from the server checks the only version out.
                Assert.True(Versions(run.ChosenDocument).Single().IsCheckedOut);
                Assert.NotEmpty(run.RibbonUI.InvalidatedControls);

                run.Type("Second draft");
                run.Save();
                run.Close();
                run.Idle();
                // The save followed by the close checks in one new version, which makes two, with
                // none left checked out.
                IWDocument[] versions = Versions(run.ChosenDocument);
                Assert.Equal(2, versions.Length);
                Assert.DoesNotContain(versions, v => v.IsCheckedOut);
                Assert.Empty(dialogs.Captions);
            }
        }

        [Fact]
        public void CtrlSThenSaveAsNewVersionMakesOneVersionWhichTheLocalCopyHolds()
        {
            using (var dialogs = new DialogCloser())
            using (var run = new OfficeHostRun("word") { ChosenDocument = _server.NewDocument("Minutes", "First draft") })
            {
                run.Load();
                run.Press("weldaVo.WorkSiteOpen");
                run.Type("Second draft");
                run.Save();
                run.Press("weldaVo.WorkSiteSaveAsVersion");

                // The Ctrl+S save and Save As New Version together give one new version, not two.
                Assert.Equal(2, Versions(run.ChosenDocument).Length);
                IWDocument local = WDocProfileManager.GetWDocumentFromPath(run.ActiveDocumentName);
                // For example, a local profile with document number 5 and version 2 needs the name
                // to end in "(5.2).txt".
                Assert.EndsWith($"({local.DocNum}.{local.VersionNumber}).txt", run.ActiveDocumentName);
                Assert.Empty(dialogs.Captions);
            }
        }

        [Fact]
        public void AfterPowerPointFailedToHandleAnOpenCtrlSStillSavesTheNextPresentation()
        {
            string hidden = Path.Combine(Path.GetTempPath(), "Hidden deck.txt");
            File.WriteAllText(hidden, "Opened in the background");
            // The handler throws only for the Open action, so every other plug-in action goes
            // through.
            Action<object, WNotificationArgs> failing = (action, args) =>
            {
                if (Equals(action, PowerPointPlugInHost.SupportedActions.Open))
                    throw new InvalidOperationException("The plug-in failed.");
            };
            using (new DialogCloser())
            using (var run = new OfficeHostRun("powerpoint") { ChosenDocument = _server.NewDocument("Deck", "First slide") })
            {
                run.Load();
                var app = (PowerPoint.Application)run.Application;
                // The app is hidden while the extra presentation opens, so that open happens in
                // the background.
                app.Visible = MsoTriState.msoFalse;
                WPlugInHost.ThisHost.Acted += failing;
                app.Presentations.Open(hidden);
                // Removing the handler right after the open limits the failure to that one
                // presentation.
                WPlugInHost.ThisHost.Acted -= failing;
                app.Visible = MsoTriState.msoTrue;

                run.Press("weldaVo.WorkSiteOpen");
                run.Save();
                run.Close();
                run.Idle();
                // Two versions show that the later save and close still reached the server.
                Assert.Equal(2, Versions(run.ChosenDocument).Length);
            }
            File.Delete(hidden);
        }

        [Theory]
        [InlineData("word")]
        [InlineData("excel")]
        [InlineData("powerpoint")]
        [InlineData("visio")]
        [InlineData("project")]
        public void ThePropertiesPaneTellsTheUserWhenNoDocumentIsOpen(string host)
        {
            using (var dialogs = new DialogCloser())
            using (var run = new OfficeHostRun(host))
            {
                run.Load();
                // Pressing EditProfile with no document open shows exactly one dialog and opens no
                // document.
                run.Press("weldaVo.EditProfile");
                Assert.Single(dialogs.Captions);
                Assert.Null(run.ActiveDocumentName);
            }
        }
    }
}
