/*
 * Drives the Word add-in through a fresh AddinHost per test, created and disposed in a using
 * block, against a ServerFixture that all tests of the class share. The tests cover connection
 * status moving from offline to available to online, an open against an unreachable preferred
 * server, ribbon XML, images and enablement following the active document, and the backstage
 * recent list reopening a closed file.
 */
using System.IO;
using System.Linq;
using Com.weldaVo.iwAddinExtension;
using Com.weldaVo.iwCommandUtilities;
using Microsoft.Office.Interop.Word;
using weldaVo.iwObjects;
using Xunit;

namespace Com.weldaVo.WorkOfficeAddIn.Tests
{
    /// <summary>Session and server connection, the ribbon's XML and state, and the backstage Open page.</summary>
    public class SessionAndRibbonTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// xUnit shares this fixture across every test of the class, so a test that changes the
        /// preferred server must restore it.
        /// </summary>
        private readonly ServerFixture _server;

        public SessionAndRibbonTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void WorkOfflineSignsOutUntilTheUserConnectsAgain()
        {
            using (var host = new AddinHost())
            {
                Assert.Contains(_server.Stand.Server.Display_name, host.Automation.GetAvailableServers());
                // Working offline keeps the status at Available rather than Online, and
                // IsWorkingOffline is read from the type, so it outlives this host.
                host.Automation.WorkOffline();
                Assert.Equal("Available", host.Automation.CheckConnectivityStatus());
                Assert.True(WAddinWorkOffline.IsWorkingOffline);

                // SnapConnect alone leaves the status at Available; only ConnectToServer below
                // brings it to Online.
                host.Manager.SnapConnect(_server.Stand.Server);
                Assert.Equal("Available", host.Automation.CheckConnectivityStatus());

                host.Automation.ConnectToServer();
                Assert.Equal("Online", host.Automation.CheckConnectivityStatus());
                // SwitchServer looks servers up by display name and returns false for an unknown
                // one instead of throwing.
                Assert.False(host.Automation.SwitchServer("no such server"));
            }
        }

        [Fact]
        public void AnOfflineServerFailsTheOpenWithAnErrorAndOpensNothing()
        {
            using (var host = new AddinHost())
            {
                // WServerMgr.Instance is static and shared with the other tests, so the finally
                // block puts the fixture's server back even when an assertion fails.
                WServerMgr.Instance.SetPreferredServer(new WWeldaVoServer("offline", "http://127.0.0.2:9/"));
                try
                {
                    // The picker is loaded with the document WeldaVoOpen will take, so no user
                    // input is needed.
                    host.Picker.Documents.Add(WDocumentManager.GetPartialDocumentInfoFromID("DB1!1.1"));
                    host.Automation.WeldaVoOpen();
                    // The failed open leaves no Word document behind and surfaces as at least one
                    // dialog caption.
                    Assert.Equal(0, host.Word.Documents.Count);
                    Assert.NotEmpty(host.Dialogs.Captions);
                }
                finally
                {
                    WServerMgr.Instance.SetPreferredServer(_server.Stand.Server);
                }
            }
        }

        [Fact]
        public void RibbonXmlLabelsAndStateFollowTheActiveDocument()
        {
            using (var host = new AddinHost())
            {
                // The ribbon XML for Word documents must declare the open control, and
                // GetRibbonButtons must list SaveAsVersion.
                Assert.Contains("weldaVo.WorkSiteOpen", host.CustomUI("Microsoft.Word.Document"));
                Assert.NotNull(host.Manager.GetWControlImage("weldaVo.GetWServers"));
                Assert.Contains("SaveAsVersion:", host.Automation.GetRibbonButtons());
                // The save-and-sync control is disabled while no document is open, and opening
                // DB1!1.1 enables it.
                Assert.False(host.Manager.GetWControlEnabled("weldaVo.WorkSiteSavenSync"));

                host.Picker.Documents.Add(WDocumentManager.GetPartialDocumentInfoFromID("DB1!1.1"));
                host.Automation.WeldaVoOpen();
                Assert.True(host.Manager.GetWControlEnabled("weldaVo.WorkSiteSavenSync"));
                // DoEvents runs queued messages so the ribbon's invalidation of the control is
                // recorded before the check.
                System.Windows.Forms.Application.DoEvents();
                Assert.Contains("weldaVo.WorkSiteSavenSync", host.Ribbon.InvalidatedControls);
            }
        }

        [Fact]
        public void TheBackstageListsRecentDocumentsAndOpensTheOneChosen()
        {
            using (var host = new AddinHost())
            {
                // Opening DB1!3.1 and closing it without saving puts it in the backstage recent
                // list.
                host.Picker.Documents.Add(WDocumentManager.GetPartialDocumentInfoFromID("DB1!3.1"));
                host.Automation.WeldaVoOpen();
                host.Word.ActiveDocument.Close(false);

                // The backstage list comes back as comma-separated ids, and the one just closed is
                // first.
                string ids = host.Automation.PressBackstageButton("Documents");
                Assert.Equal("DB1!3.1", ids.Split(',').First());
                // Items are chosen by a one-based string index, so "1" reopens the first entry;
                // the profile found from the opened file's path confirms which document it is.
                host.Automation.OpenBackstageItem("1");
                Assert.Equal("DB1!3.1", WDocProfileManager.GetWDocumentFromPath(host.Word.ActiveDocument.FullName).ID);
            }
        }
    }
}
