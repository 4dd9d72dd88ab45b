using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Xunit;

namespace WeldaVo.Server.Rest.Service.Tests
{
    /// <summary>The jobs of the REST client (iClientV2) against the document-server stand-in.</summary>
    public class RestServiceTests : IClassFixture<StandIn>
    {
        private readonly StandIn _server;
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "rest-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Nearly every client call overwrites this by ref with the last reply, which the last test
        /// searches for the server's error text.
        /// </summary>
        private string _json = string.Empty;

        public RestServiceTests(StandIn server)
        {
            _server = server;
            Directory.CreateDirectory(_temp);
        }

        /// <summary>
        /// A bare folder reference holding only ID and library; IDs take the form library!number,
        /// so DB1!2 is a folder in library DB1.
        /// </summary>
        private static WFolder Folder(string id) => new WFolder { ID = id, Database = "DB1" };

        /// <summary>
        /// The name serves as both the file name and the description, which lets later tests find
        /// the uploaded document by description in a listing.
        /// </summary>
        private IWDocument Upload(iClientV2 client, string folderId, string name, string text)
        {
            string file = Path.Combine(_temp, name + ".txt");
            File.WriteAllText(file, text);
            var profile = new WDocument { Description = name, Type = "ANSI", Class = "DOC", DocExtension = "txt", FilePath = file };
            Assert.Equal(0, client.UploadFileToFolder(Folder(folderId), file, profile, IWEnumFileLockOption.iwFileUnlock, "", out IWDocument doc, ref _json));
            return doc;
        }

        [Fact]
        public void SignInThroughTheServerManagerReadsUserAndLibraries()
        {
            // Goes through the server manager, which reads the entry the fixture registered and
            // the sign-in settings it wrote, instead of through the fixture's Client helper.
            IWWeldaVoServer server = WServerMgr.Instance.AllServers.ItemByID(StandIn.ServerName);
            server.AutoLogin(out int code, out string error, false);

            Assert.Equal(0, code);
            Assert.True(server.Connected);
            Assert.Equal("ALICE", server.LoginUserID);
            Assert.Equal("Alice Example", server.LoginUser.full_name);
            Assert.Contains("DB1", server.Databases);
            Assert.Equal("60", server.GetSysConfig().ValueByName("session_timeout_minutes"));

            // With a wrong password, a new client's AutoLogin must fail with 401 and leave no
            // token; the finally block restores the password so later tests can still sign in.
            _server.SignInAs("ALICE", "wrong");
            try
            {
                var client = new iClientV2();
                client.Initialize(_server.Url + WWeldaVoServer.RestApiPath, _server.Url, null, null);
                Assert.Equal(-1, client.AutoLogin());
                Assert.Equal(401, client.LastErrorCode);
                Assert.Null(client.Token);
            }
            finally
            {
                _server.SignInAs("ALICE", "alice-pw");
            }
        }

        [Fact]
        public void FolderUploadListDownloadAndEmailFiling()
        {
            var client = _server.Client();
            string folderId = null;
            // DB1!2 is the seeded Documents folder, and the new subfolder's ID must stay in
            // library DB1.
            Assert.Equal(0, client.CreateSubFolder(Folder("DB1!2"), new WFolderProfile { Name = "Reports" }, ref folderId, ref _json));
            Assert.StartsWith("DB1!", folderId);

            IWDocument doc = Upload(client, folderId, "Quarterly", "figures: 1, 2, 3\n");
            Assert.Equal(1, doc.VersionNumber);
            Assert.Equal("Quarterly", doc.Description);

            Assert.Equal(0, client.GetFolderChildren(Folder(folderId), 0, out IWObjects children, ref _json));
            // The folder was just created, so the uploaded document must be its only child.
            Assert.Equal(new[] { doc.ID }, children.Cast<IWObject>().Select(o => o.ID));

            string copy = Path.Combine(_temp, "back.txt");
            // Downloads the item as listed and compares it byte for byte with the file that was
            // uploaded.
            Assert.Equal(0, client.GetDocumentFile((IWDocument)children.Item(0), copy));
            Assert.Equal(File.ReadAllBytes(Path.Combine(_temp, "Quarterly.txt")), File.ReadAllBytes(copy));

            // ProjectID names the target folder, and the document description is expected to come
            // back as the filed email's Subject.
            var request = new WEMFilingRequest();
            request.DocProfile.Description = "Re: figures";
            request.EmailFilingProfile.ProjectID = folderId;
            request.EmailFilingProfile.MessageID = "<msg-1@example.test>";
            request.EmailFilingProfile.Type = 1;
            request.OtherProperties.AddItem("PR_OPERATOR=ALICE");
            var requests = new WObjects();
            requests.AddItem(request);
            Assert.Equal(0, client.EmailFilingRequest(requests, "DB1", ref _json));

            client.GetFolderChildren(Folder(folderId), 0, out children, ref _json);
            // The return code of this listing is not checked; Single throws unless exactly one
            // email is in the folder.
            var email = children.Cast<IWObject>().OfType<IWEmail>().Single();
            Assert.Equal("Re: figures", email.Subject);
        }

        [Fact]
        public void FoldersAndWorkspacesBrowseSearchAndCreate()
        {
            var client = _server.Client();
            // In the seed, DB1!2 is Documents inside workspace DB1!1, so its path is the workspace
            // name, then the folder name, each after a backslash.
            Assert.Equal(0, client.GetDmsFolder(Folder("DB1!2"), null, out IWFolder folder, ref _json));
            Assert.Equal("Documents", folder.Name);
            Assert.Equal("DB1!1", folder.Workspace_ID);
            Assert.Equal(0, client.GetDmsFolderPath(folder, null, out string path, ref _json));
            Assert.Equal("\\Example Matter\\Documents", path);

            Assert.Equal(0, client.GetWorkspace(Folder("DB1!1"), out IWWorkspace workspace, ref _json));
            Assert.Equal("Example Matter", workspace.Name);
            string newId = null;
            Assert.Equal(0, client.CreateFolderInWorkspace(workspace, new WFolderProfile { Name = "Correspondence" }, ref newId, ref _json));
            Assert.Equal(0, client.GetWorkspaceChildren(workspace, 50, out IWObjects children, ref _json));
            Assert.Contains(newId, children.Cast<IWObject>().Select(o => o.ID));

            var search = new WWorkspaceSearchParameters();
            search.Add(WWorkspaceSearchAttributeID.WSSearchAttr_Name, "Example");
            // A partial name is enough to match: Example finds the seeded workspace and Correspond
            // finds the folder created above.
            Assert.Equal(0, client.WorkspaceSearch(search, "DB1", out IWObjects found, out _, ref _json));
            Assert.Equal("DB1!1", found.Item(0).ID);

            var folders = new WFolderSearchParameters();
            folders.Add(WFolderSearchAttributeID.wscSearchAttributeName, "Correspond");
            Assert.Equal(0, client.FolderSearch(folders, "DB1", out found, out _, ref _json));
            Assert.Equal(newId, found.Item(0).ID);

            Assert.Equal(0, client.GetRecentWorkspaces(7, 10, 0, false, null, out IWObjects recent, out _, ref _json));
            Assert.Equal("DB1!1", recent.Item(0).ID);
        }

        [Fact]
        public void DocumentVersionsLocksHistoryAndPath()
        {
            var client = _server.Client();
            IWDocument doc = Upload(client, "DB1!2", "Contract", "v1");

            File.WriteAllText(Path.Combine(_temp, "v2.txt"), "v2");
            // The same document is passed as both arguments; the new version keeps the document
            // number and takes version 2.
            Assert.Equal(0, client.UploadAsNewVersion(doc, doc, Path.Combine(_temp, "v2.txt"), null, IWEnumFileLockOption.iwFileUnlock, "second", out IWDocument v2, ref _json));
            Assert.Equal(doc.DocNum, v2.DocNum);
            Assert.Equal(2, v2.VersionNumber);

            IWCheckoutInfo lockInfo = new WCheckoutInfo { checkout_path = "/tmp/Contract.txt", checkout_comment = "editing" };
            Assert.Equal(0, client.LockDocument(v2, ref lockInfo, ref _json));
            Assert.Equal(0, client.GetDocumentCheckoutInfo(v2, out IWCheckoutInfo info, ref _json));
            Assert.Equal("ALICE", info.in_use_by);
            Assert.Equal("/tmp/Contract.txt", info.checkout_path);
            IWDocument unlocked = v2;
            // Once the lock is deleted, checkout info comes back null instead of showing who held
            // it.
            Assert.Equal(0, client.DeleteDocumentLock(v2, ref unlocked, ref _json));
            client.GetDocumentCheckoutInfo(v2, out info, ref _json);
            Assert.Null(info);

            var history = new WDocumentHistory { activity_code = IWDocumentHistoryType.iwHistoryView, application = "TESTS" };
            Assert.Equal(0, client.UpdateDocumentHistory(v2, history, ref _json));

            // The document's path resolves through its parent folder, DB1!2, to the same path the
            // folder itself reports.
            Assert.Equal(0, client.GetDocumentPath(v2, out IWWorkspace workspace, out IWFolder parent, out string path, ref _json));
            Assert.Equal("\\Example Matter\\Documents", path);
            Assert.Equal("DB1!2", parent.ID);
        }

        [Fact]
        public void UsersMeByIdAndByEmail()
        {
            var client = _server.Client();
            // The signed-in user, the lookup by ID and the lookup by SMTP address must all resolve
            // to the one seeded user.
            Assert.Equal(0, client.GetLoginUser("DB1", out IWUser me, ref _json));
            Assert.Equal("alice@example.test", me.email);
            Assert.Equal(0, client.GetUser("ALICE", "DB1", out IWUser user, ref _json));
            Assert.Equal("Alice Example", user.full_name);
            Assert.Equal(0, client.SearchUserBySmtpAddress("DB1", "alice@example.test", out List<IWUser> users, ref _json));
            Assert.Equal("ALICE", users.Single().id);
        }

        [Fact]
        public void ConfigAndSettingFilesAreStagedWithAManifest()
        {
            var client = _server.Client();
            // The config folder holds a stale file that the server does not have.
            string config = Path.Combine(_temp, "config"), staging = Path.Combine(_temp, "staging");
            Directory.CreateDirectory(config);
            File.WriteAllText(Path.Combine(config, "old.xml"), "gone from the server");

            // Files from the server are written into staging, not into the config folder.
            Assert.Equal(0, client.GetConfigFieldFiles("agent", config, null, staging, "DB1"));
            Assert.Equal("<configuration />\n", File.ReadAllText(Path.Combine(staging, "agent.config")));

            Assert.Equal(0, client.GetSettingFiles("agent", config, null, staging));
            Assert.Equal("<settings />\n", File.ReadAllText(Path.Combine(staging, "policy.xml")));
            // The manifest written to staging must name the stale local file.
            Assert.Contains("old.xml", File.ReadAllText(Path.Combine(staging, WConfigurationManifest.FileName)));
        }

        [Fact]
        public void An401SignsInAgainAndRepeatsTheCall()
        {
            var client = _server.Client();
            object before = client.Token;
            // Expiring every token makes the next call get 401; the client should sign in again
            // with the still-valid settings, repeat the call, return 0 and hold a new token.
            _server.Admin("expire-tokens");

            Assert.Equal(0, client.GetDmsFolder(Folder("DB1!2"), null, out IWFolder folder, ref _json));
            Assert.Equal("Documents", folder?.Name);
            Assert.NotEqual(before, client.Token);
        }

        [Fact]
        public void An401OnAPutSignsInAgainAndSendsTheProfileAgain()
        {
            var client = _server.Client();
            IWDocument doc = Upload(client, "DB1!2", "Memo", "m");
            // The description is changed only locally, so the listing shows it only if the retried
            // PUT sent the profile body a second time.
            doc.Description = "Memo, final";
            _server.Admin("expire-tokens");

            Assert.Equal(0, client.UpdateDocumentProfile(doc, ref _json));
            client.GetFolderChildren(Folder("DB1!2"), 0, out IWObjects children, ref _json);
            Assert.Contains("Memo, final", children.Cast<IWObject>().OfType<IWDocument>().Select(d => d.Description));
        }

        [Fact]
        public void ADownloadOverALongerFileLeavesOnlyTheDocument()
        {
            var client = _server.Client();
            IWDocument doc = Upload(client, "DB1!2", "Short", "new");
            string copy = Path.Combine(_temp, "copy.txt");
            // The target already holds a longer text; the download must truncate it so only the
            // three bytes of the new document remain.
            File.WriteAllText(copy, "an older, longer content");

            Assert.Equal(0, client.GetDocumentFile((IWObject)doc, copy));
            Assert.Equal("new", File.ReadAllText(copy));
        }

        [Fact]
        public void ATokenSentInSetCookieReplacesTheSessionToken()
        {
            var client = _server.Client();
            object before = client.Token;
            // After rotation the server replaces the token at its next use, so the GetLoginUser
            // call must succeed and leave the client holding a different token.
            _server.Admin("rotate-tokens");

            Assert.Equal(0, client.GetLoginUser("DB1", out _, ref _json));
            Assert.NotEqual(before, client.Token);
            _server.SignInAs("ALICE", "wrong");
            try
            {
                // The old token has ended and signing in again would fail: only the new token works.
                Assert.Equal(0, client.GetUser("ALICE", "DB1", out IWUser user, ref _json));
                Assert.NotNull(user);
            }
            finally
            {
                _server.SignInAs("ALICE", "alice-pw");
            }
        }

        [Fact]
        public void SearchPagesWithLimitOffsetAndTotal()
        {
            var client = _server.Client();
            string a = null, b = null;
            client.CreateSubFolder(Folder("DB1!2"), new WFolderProfile { Name = "Paged A" }, ref a, ref _json);
            client.CreateSubFolder(Folder("DB1!2"), new WFolderProfile { Name = "Paged B" }, ref b, ref _json);

            var search = new WFolderSearchParameters();
            search.Add(WFolderSearchAttributeID.wscSearchAttributeName, "Paged");
            // Two folders match Paged; with limit 1, offset 1 and total requested, the page must
            // hold only the second folder created, b, while total counts both.
            search.Add(WFolderSearchAttributeID.wscSearchAttributeLimit, "1");
            search.Add(WFolderSearchAttributeID.wscSearchAttributeOffset, "1");
            search.Add(WFolderSearchAttributeID.wscSearchAttributeTotal, "true");
            Assert.Equal(0, client.FolderSearch(search, "DB1", out IWObjects page, out int total, ref _json));

            Assert.Equal(2, total);
            Assert.Equal(new[] { b }, page.Cast<IWObject>().Select(o => o.ID));
        }

        [Fact]
        public void ErrorRepliesFailTheCallAndKeepTheServerMessage()
        {
            var client = _server.Client();
            IWCheckoutInfo lockInfo = new WCheckoutInfo { checkout_path = "/tmp/x.txt" };
            // Document 999 does not exist, so the lock fails with -1 and a 404 status, and the ref
            // lock info is set to null.
            Assert.Equal(-1, client.LockDocument(new WDocument { ID = "DB1!999.1", Database = "DB1" }, ref lockInfo, ref _json));
            Assert.Equal(404, client.LastHttpStatusCode);
            Assert.Null(lockInfo);

            string file = Path.Combine(_temp, "lost.txt");
            File.WriteAllText(file, "x");
            var profile = new WDocument { Description = "Lost", Type = "ANSI", Class = "DOC" };
            // An upload into a missing folder fails with a null document, while the reply body
            // still reaches _json and holds the server's not-found message.
            Assert.Equal(-1, client.UploadFileToFolder(Folder("DB1!999"), file, profile, IWEnumFileLockOption.iwFileUnlock, "", out IWDocument doc, ref _json));
            Assert.Null(doc);
            Assert.Contains("not found", _json);
        }
    }
}
