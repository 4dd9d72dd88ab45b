/*
 * Exercises the REST agency of a server object signed in as ALICE, across its workspace, folder,
 * document, user, group, setting and form agents. It runs against the AgencyStandIn fixture, whose
 * seed adds BOB, a LAWYERS group, a Budget document with trustees, saved settings, visible fields
 * and captions. Results are checked against those seed values. Failing calls return null or an
 * empty array, and their outcome is read from the agent's IWRestAgentStatus and LastReturnCode.
 * The fixture is shared by the class, so changes made by one test, such as a new version, a new
 * folder or expired tokens, stay for the tests after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.TestSupport;
using Xunit;

namespace weldaVo.iwObjects.Tests
{
    /// <summary>The server's REST agency (IWWeldaVoServer.RestAgency) against the document-server stand-in.</summary>
    public class RestAgencyTests : IClassFixture<AgencyStandIn>
    {
        private readonly AgencyStandIn _stand;
        private readonly IWRestAgency _agency;

        public RestAgencyTests(AgencyStandIn stand)
        {
            _stand = stand;
            // The agency belongs to the fixture's server object, which the fixture signed in as
            // ALICE, so every call here runs as ALICE.
            _agency = stand.Server.RestAgency;
        }

        /// <summary>
        /// Casts an agent to IWRestAgentStatus to read its Succeeded flag and LastRequestException.
        /// </summary>
        private static IWRestAgentStatus Status(object agent) => (IWRestAgentStatus)agent;

        [Fact]
        public void BrowsesAWorkspaceAndAFolderAndTheirPaths()
        {
            // Lists children of workspace DB1!1 with room for 10. The Documents folder among them
            // is DB1!2, as GetFolderPath shows below.
            IWObject[] top = _agency.WorkspaceAgent.GetWorkspaceChildren("DB1", "DB1!1", 10, out bool more);
            IWFolder folder = top.OfType<IWFolder>().Single(f => f.Name == "Documents");
            Assert.False(more);

            // With a limit of 1, one document comes back and more is true, because the folder
            // holds Welcome and Budget. With a limit of 10 both come back.
            IWObject[] children = _agency.WorkspaceAgent.GetFolderChildren("DB1", folder.ID, null, 1, out more, null, null);
            Assert.IsAssignableFrom<IWDocument>(Assert.Single(children));
            Assert.True(more);
            children = _agency.WorkspaceAgent.GetFolderChildren("DB1", folder.ID, null, 10, out more, null, null);
            Assert.Equal(new[] { "Budget", "Welcome" }, children.Cast<IWDocument>().Select(d => d.Description).OrderBy(n => n));
            // ResponseAsJson holds the raw reply of the agent's last call.
            Assert.Contains("\"Welcome\"", _agency.WorkspaceAgent.ResponseAsJson);

            Assert.Equal(new[] { "DB1!1", "DB1!2" }, _agency.FolderAgent.GetFolderPath(folder).Select(f => f.ID));
            // GetDocumentPath gives one entry per path, each an IWFolder[] from the workspace
            // down; this document has one path.
            object[] paths = _agency.DocumentAgent.GetDocumentPath(children[0]);
            Assert.Equal(new[] { "Example Matter", "Documents" }, ((IWFolder[])Assert.Single(paths)).Select(f => f.Name));
            Assert.Equal("Example Matter", _agency.WorkspaceAgent.GetWorkspaceProperties(new WObject("DB1", "DB1!1")).Name);
        }

        [Fact]
        public void SearchesDocumentsByCriteriaWithinAWorkspace()
        {
            // Budget's author is BOB in EditedSeed, so the ALICE criteria within DB1!1 match only
            // Welcome.
            var byAuthor = new Dictionary<string, object> { ["author"] = "ALICE", ["container_id"] = "DB1!1", ["exclude_emails"] = true };
            IWDocument[] found = _agency.DocumentAgent.SearchDocuments("DB1", byAuthor, 10, out bool more, null);
            Assert.Equal("Welcome", Assert.Single(found).Description);
            Assert.False(more);

            found = _agency.DocumentAgent.SearchDocuments("DB1", new Dictionary<string, object> { ["anywhere"] = "budg" }, 10, out more, null);
            Assert.Equal("DB1!2.1", Assert.Single(found).ID);

            // A search with no match returns an empty array yet Succeeded stays true. In the
            // offline test at the end, Succeeded is false.
            found = _agency.DocumentAgent.SearchDocuments("DB1", new Dictionary<string, object> { ["name"] = "no such document" }, 10, out more, null);
            Assert.Empty(found);
            Assert.False(more);
            Assert.True(Status(_agency.DocumentAgent).Succeeded);

            // The classes are sorted before comparing, so the order the server lists them in
            // doesn't matter.
            Assert.Equal(new[] { "DOC", "MEMO" }, _agency.DocumentAgent.GetDocumentClasses(new WRestQuery().Add("query", "*")).Select(c => c.Id).OrderBy(c => c));
        }

        [Fact]
        public void ChecksOutDownloadsAndChecksInANewVersion()
        {
            IWRestDocumentAgent agent = _agency.DocumentAgent;
            IWDocument doc = agent.GetDocument(new WObject("DB1", "DB1!1.1"));
            string file = Path.Combine(Path.GetTempPath(), "agency-" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                // CheckoutDocument records checkout_path, which GetDocumentCheckoutInfo hands
                // back. DownloadDocument then writes the content to that file.
                Assert.True(agent.CheckoutDocument(doc, new WCheckoutInfo { checkout_path = file }));
                Assert.Equal(file, agent.GetDocumentCheckoutInfo(doc).checkout_path);
                Assert.True(agent.DownloadDocument(doc, file));
                Assert.StartsWith("Welcome", File.ReadAllText(file));
                Assert.Contains(agent.GetRecentDocuments(null), d => d.DocNum == 1);

                File.WriteAllText(file, "second");
                // The new version is built from a freshly read copy of the document and the
                // rewritten file. It comes back as version 2, is no longer checked out, and
                // versions list newest first.
                IWDocument version = agent.CreateNewVersion(agent.GetDocument(doc), file, "edited", false);
                Assert.Equal(2, version.VersionNumber);
                Assert.False(agent.GetDocument(version).IsCheckedOut);
                Assert.Equal(new long[] { 2, 1 }, agent.GetDocumentVersions(version, 10).Select(v => v.VersionNumber));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RecentFoldersAndWorkspacesFollowBrowsing()
        {
            // Browsing folder DB1!2 is enough for it and its workspace DB1!1 to show in the recent
            // lists.
            _agency.WorkspaceAgent.GetFolderChildren("DB1", "DB1!2", null, 10, out _, null, null);

            Assert.Contains(_agency.WorkspaceAgent.GetRecentWorkspaces("", null), w => w.ID == "DB1!1");
            Assert.Contains(_agency.WorkspaceAgent.GetRecentFolders(0, null), f => f.ID == "DB1!2");
        }

        [Fact]
        public void LooksUpUsersGroupMembersAndTrustees()
        {
            Assert.Equal("ALICE", _agency.UserAgent.GetLoginUser().id);
            // Both lookups use a WRestQuery; "*" gives both users, sorted before comparing, and
            // "bob" gives only BOB.
            Assert.Equal(new[] { "ALICE", "BOB" }, _agency.UserAgent.LookupUsers(new WRestQuery().Add("query", "*")).Select(u => u.id).OrderBy(u => u));
            Assert.Equal("Bob Example", Assert.Single(_agency.UserAgent.LookupUsers(new WRestQuery().Add("query", "bob"))).full_name);
            Assert.Equal(new[] { "ALICE", "BOB" }, _agency.GroupAgent.GetGroupMembers("LAWYERS", null).Select(u => u.id));
            // EditedSeed gives BOB the matter DB1!1, which is why BOB is the one user returned
            // here.
            Assert.Equal("BOB", Assert.Single(_agency.UserAgent.GetMyMattersUsers("DB1", "ALICE")).id);

            // Security comes from Budget's seed entry. Private default security maps to
            // kWSecurityTypePrivate, user trustees come before group trustees, and the group ACL
            // carries the group's full_name.
            IWSecurity security = _agency.DocumentAgent.GetDocumentSecurity(new WDocument { ID = "DB1!2.1", Database = "DB1" });
            Assert.Equal(WSecurityType.kWSecurityTypePrivate, security.DefaultSecurity);
            Assert.Equal(new[] { "BOB:full_access", "LAWYERS:read" }, security.ACLs.Select(a => a.id + ":" + a.access));
            Assert.Equal("Lawyers", security.ACLs[1].name);
        }

        [Fact]
        public void ReadsTheSettingsSavedForTheUser()
        {
            // ALICE's saved grid_columns hold only a document list, so FolderList is null. BOB has
            // no saved settings, so his whole result is null.
            IWGridViewFields columns = _agency.SettingAgent.GetGridColumnHeaders("ALICE");
            Assert.Equal(new[] { "name", "author", "edit_date" }, columns.DocumentList.Select(c => c.Name));
            Assert.Equal(WSProfileAttributeID.imProfileAuthor, columns.DocumentList[1].ID);
            Assert.Null(columns.FolderList);
            Assert.Null(_agency.SettingAgent.GetGridColumnHeaders("BOB"));
            Assert.True(_agency.SettingAgent.GetMailboxSyncSetting());

            // The form's edit_document field names map in order to profile attribute ids.
            Assert.Equal(new[] { WSProfileAttributeID.imProfileName, WSProfileAttributeID.imProfileAuthor, WSProfileAttributeID.imProfileClass },
                _agency.FormAgent.GetDocumentVisibleFields("DB1"));
        }

        [Fact]
        public void CaptionsAreTheLabelsTheServerGives()
        {
            IWCaptionInfos captions = _stand.Server.Captions;

            // The seed's author caption relabels imProfileAuthor. lblWorkList gets the seed's
            // label over the default passed in, and lblClients has no caption, so it gives null.
            Assert.Equal("Originator", captions.GetLabelByID(WSProfileAttributeID.imProfileAuthor));
            Assert.Equal("Matter list", captions.GetLabelByID(IWEnumCaptionID.lblWorkList, "Recent matters"));
            Assert.Null(captions.GetLabelByID(IWEnumCaptionID.lblClients));
        }

        [Fact]
        public void MakesANewFolderAndReportsTheServersRefusal()
        {
            // The new folder stays on the shared fixture after this test.
            IWFolder made = _agency.FolderAgent.CreateDocumentFolder(new WWorkspace { ID = "DB1!1", Database = "DB1" }, "Letters");
            Assert.Equal("Letters", _agency.FolderAgent.GetFolder("DB1", made.ID).Name);

            // A blank name is refused with 400. The call returns null and the server's message
            // becomes LastRequestException.
            Assert.Null(_agency.FolderAgent.CreateDocumentFolder(made, " "));
            Assert.False(Status(_agency.FolderAgent).Succeeded);
            Assert.Equal(400, _agency.FolderAgent.LastReturnCode);
            Assert.Equal("a folder needs a name", Status(_agency.FolderAgent).LastRequestException.Message);

            // An unknown folder gives null with 404 kept in LastReturnCode.
            Assert.Null(_agency.FolderAgent.GetFolder("DB1", "DB1!999"));
            Assert.Equal(404, _agency.FolderAgent.LastReturnCode);
        }

        [Fact]
        public void SignsInAgainWhenTheSessionEnded()
        {
            // Every token is dropped. GetLoginUser still returns ALICE because the agency signs in
            // again and repeats the call; the ?. turns a null user into a failed comparison rather
            // than an exception.
            _stand.Admin("expire-tokens");

            Assert.Equal("ALICE", _agency.UserAgent.GetLoginUser()?.id);
        }

        [Fact]
        public void WithoutAServerCallsFailAndAnswerEmpty()
        {
            // The server object points at a free local port where no server is started. AutoLogin
            // reports a nonzero code instead of throwing.
            var offline = new WWeldaVoServer("offline", $"http://127.0.0.1:{StandInServer.FreePort()}/");
            offline.AutoLogin(out int code, out _, true);
            Assert.NotEqual(0, code);

            // Without a reachable server, search gives an empty array with Succeeded false, and
            // GetLoginUser gives null.
            IWDocument[] found = offline.RestAgency.DocumentAgent.SearchDocuments("DB1", new Dictionary<string, object> { ["name"] = "x" }, 10, out bool more, null);
            Assert.Empty(found);
            Assert.False(Status(offline.RestAgency.DocumentAgent).Succeeded);
            Assert.Null(offline.RestAgency.UserAgent.GetLoginUser());
        }
    }

    /// <summary>
    /// The document-server stand-in (tests/Shared) with the seed plus a second user, a group, a
    /// trustee list, saved settings, a form and captions, and its server object signed in as ALICE.
    /// </summary>
    public sealed class AgencyStandIn : WorkServerStandIn
    {
        /// <summary>
        /// The edited seed goes to the base class. SignInServer then signs the server object in, so
        /// its agency runs as ALICE.
        /// </summary>
        public AgencyStandIn() : base("RestAgencyTests", EditedSeed())
        {
            SignInServer();
        }

        private static JObject EditedSeed()
        {
            // Starts from Seed() and adds to it. Newtonsoft's JObject.Parse accepts the
            // single-quoted JSON used below.
            JObject seed = Seed();
            ((JArray)seed["users"]).Add(JObject.Parse("{'id':'BOB','password':'bob-pw','full_name':'Bob Example','preferred_database':'DB1'}"));
            ((JArray)seed["documents"]).Add(JObject.Parse("{'id':'DB1!2.1','parent_id':'DB1!2','name':'Budget','extension':'txt','class':'MEMO','author':'BOB','default_security':'private',"
                + "'user_trustees':[{'id':'BOB','access':'full_access'}],'group_trustees':[{'id':'LAWYERS','access':'read'}],'content':'numbers'}"));
            seed["groups"] = JArray.Parse("[{'id':'LAWYERS','full_name':'Lawyers','members':['ALICE','BOB']}]");
            // Indexing seed["matters"] requires the seed to have a matters object already. new
            // JArray("DB1!1") gives BOB a one-item list.
            seed["matters"]["BOB"] = new JArray("DB1!1");
            seed["user_settings"] = JObject.Parse("{'ALICE':{'grid_columns':{'document':['name','author','edit_date']},'mailbox_sync':true}}");
            seed["forms"] = JObject.Parse("{'visible_fields':{'edit_document':['name','author','class']}}");
            seed["captions"] = JArray.Parse("[{'id':'author','label':'Originator'},{'id':'10','label':'Matter list'}]");
            return seed;
        }
    }
}
