using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Com.weldaVo.iwSingleton;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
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
            _agency = stand.Server.RestAgency;
        }

        private static IWRestAgentStatus Status(object agent) => (IWRestAgentStatus)agent;

        [Fact]
        public void BrowsesAWorkspaceAndAFolderAndTheirPaths()
        {
            IWObject[] top = _agency.WorkspaceAgent.GetWorkspaceChildren("DB1", "DB1!1", 10, out bool more);
            IWFolder folder = top.OfType<IWFolder>().Single(f => f.Name == "Documents");
            Assert.False(more);

            IWObject[] children = _agency.WorkspaceAgent.GetFolderChildren("DB1", folder.ID, null, 1, out more, null, null);
            Assert.IsAssignableFrom<IWDocument>(Assert.Single(children));
            Assert.True(more);
            children = _agency.WorkspaceAgent.GetFolderChildren("DB1", folder.ID, null, 10, out more, null, null);
            Assert.Equal(new[] { "Budget", "Welcome" }, children.Cast<IWDocument>().Select(d => d.Description).OrderBy(n => n));
            Assert.Contains("\"Welcome\"", _agency.WorkspaceAgent.ResponseAsJson);

            Assert.Equal(new[] { "DB1!1", "DB1!2" }, _agency.FolderAgent.GetFolderPath(folder).Select(f => f.ID));
            object[] paths = _agency.DocumentAgent.GetDocumentPath(children[0]);
            Assert.Equal(new[] { "Example Matter", "Documents" }, ((IWFolder[])Assert.Single(paths)).Select(f => f.Name));
            Assert.Equal("Example Matter", _agency.WorkspaceAgent.GetWorkspaceProperties(new WObject("DB1", "DB1!1")).Name);
        }

        [Fact]
        public void SearchesDocumentsByCriteriaWithinAWorkspace()
        {
            var byAuthor = new Dictionary<string, object> { ["author"] = "ALICE", ["container_id"] = "DB1!1", ["exclude_emails"] = true };
            IWDocument[] found = _agency.DocumentAgent.SearchDocuments("DB1", byAuthor, 10, out bool more, null);
            Assert.Equal("Welcome", Assert.Single(found).Description);
            Assert.False(more);

            found = _agency.DocumentAgent.SearchDocuments("DB1", new Dictionary<string, object> { ["anywhere"] = "budg" }, 10, out more, null);
            Assert.Equal("DB1!2.1", Assert.Single(found).ID);

            found = _agency.DocumentAgent.SearchDocuments("DB1", new Dictionary<string, object> { ["name"] = "no such document" }, 10, out more, null);
            Assert.Empty(found);
            Assert.False(more);
            Assert.True(Status(_agency.DocumentAgent).Succeeded);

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
                Assert.True(agent.CheckoutDocument(doc, new WCheckoutInfo { checkout_path = file }));
                Assert.Equal(file, agent.GetDocumentCheckoutInfo(doc).checkout_path);
                Assert.True(agent.DownloadDocument(doc, file));
                Assert.StartsWith("Welcome", File.ReadAllText(file));
                Assert.Contains(agent.GetRecentDocuments(null), d => d.DocNum == 1);

                File.WriteAllText(file, "second");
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
            _agency.WorkspaceAgent.GetFolderChildren("DB1", "DB1!2", null, 10, out _, null, null);

            Assert.Contains(_agency.WorkspaceAgent.GetRecentWorkspaces("", null), w => w.ID == "DB1!1");
            Assert.Contains(_agency.WorkspaceAgent.GetRecentFolders(0, null), f => f.ID == "DB1!2");
        }

        [Fact]
        public void LooksUpUsersGroupMembersAndTrustees()
        {
            Assert.Equal("ALICE", _agency.UserAgent.GetLoginUser().id);
            Assert.Equal(new[] { "ALICE", "BOB" }, _agency.UserAgent.LookupUsers(new WRestQuery().Add("query", "*")).Select(u => u.id).OrderBy(u => u));
            Assert.Equal("Bob Example", Assert.Single(_agency.UserAgent.LookupUsers(new WRestQuery().Add("query", "bob"))).full_name);
            Assert.Equal(new[] { "ALICE", "BOB" }, _agency.GroupAgent.GetGroupMembers("LAWYERS", null).Select(u => u.id));
            Assert.Equal("BOB", Assert.Single(_agency.UserAgent.GetMyMattersUsers("DB1", "ALICE")).id);

            IWSecurity security = _agency.DocumentAgent.GetDocumentSecurity(new WDocument { ID = "DB1!2.1", Database = "DB1" });
            Assert.Equal(WSecurityType.kWSecurityTypePrivate, security.DefaultSecurity);
            Assert.Equal(new[] { "BOB:full_access", "LAWYERS:read" }, security.ACLs.Select(a => a.id + ":" + a.access));
            Assert.Equal("Lawyers", security.ACLs[1].name);
        }

        [Fact]
        public void ReadsTheSettingsSavedForTheUser()
        {
            IWGridViewFields columns = _agency.SettingAgent.GetGridColumnHeaders("ALICE");
            Assert.Equal(new[] { "name", "author", "edit_date" }, columns.DocumentList.Select(c => c.Name));
            Assert.Equal(WSProfileAttributeID.imProfileAuthor, columns.DocumentList[1].ID);
            Assert.Null(columns.FolderList);
            Assert.Null(_agency.SettingAgent.GetGridColumnHeaders("BOB"));
            Assert.True(_agency.SettingAgent.GetMailboxSyncSetting());

            Assert.Equal(new[] { WSProfileAttributeID.imProfileName, WSProfileAttributeID.imProfileAuthor, WSProfileAttributeID.imProfileClass },
                _agency.FormAgent.GetDocumentVisibleFields("DB1"));
        }

        [Fact]
        public void MakesANewFolderAndReportsTheServersRefusal()
        {
            IWFolder made = _agency.FolderAgent.CreateDocumentFolder(new WWorkspace { ID = "DB1!1", Database = "DB1" }, "Letters");
            Assert.Equal("Letters", _agency.FolderAgent.GetFolder("DB1", made.ID).Name);

            Assert.Null(_agency.FolderAgent.CreateDocumentFolder(made, " "));
            Assert.False(Status(_agency.FolderAgent).Succeeded);
            Assert.Equal(400, _agency.FolderAgent.LastReturnCode);
            Assert.Equal("a folder needs a name", Status(_agency.FolderAgent).LastRequestException.Message);

            Assert.Null(_agency.FolderAgent.GetFolder("DB1", "DB1!999"));
            Assert.Equal(404, _agency.FolderAgent.LastReturnCode);
        }

        [Fact]
        public void SignsInAgainWhenTheSessionEnded()
        {
            _stand.Admin("expire-tokens");

            Assert.Equal("ALICE", _agency.UserAgent.GetLoginUser()?.id);
        }

        [Fact]
        public void WithoutAServerCallsFailAndAnswerEmpty()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var offline = new WWeldaVoServer("offline", $"http://127.0.0.1:{port}/");
            offline.AutoLogin(out int code, out _, true);
            Assert.NotEqual(0, code);

            IWDocument[] found = offline.RestAgency.DocumentAgent.SearchDocuments("DB1", new Dictionary<string, object> { ["name"] = "x" }, 10, out bool more, null);
            Assert.Empty(found);
            Assert.False(Status(offline.RestAgency.DocumentAgent).Succeeded);
            Assert.Null(offline.RestAgency.UserAgent.GetLoginUser());
        }
    }

    /// <summary>
    /// The document-server stand-in, started once in this process on a free port with a temp data
    /// folder and the seed plus a second user, a group, a trustee list, saved settings and a form;
    /// the settings (HKCU) point the server manager and the sign-in at it, and are put back after.
    /// </summary>
    public sealed class AgencyStandIn : IDisposable
    {
        public const string ServerName = "RestAgencyTests";
        private readonly string _data = Path.Combine(Path.GetTempPath(), "workserver-" + Guid.NewGuid().ToString("N"));
        private readonly string[] _userSignIn;

        public AgencyStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "WorkServer", "seed.json")))
            {
                root = Path.GetDirectoryName(root);
            }
            JObject seed = JObject.Parse(File.ReadAllText(Path.Combine(root, "stubs", "WorkServer", "seed.json")));
            ((JArray)seed["users"]).Add(JObject.Parse("{'id':'BOB','password':'bob-pw','full_name':'Bob Example','preferred_database':'DB1'}"));
            ((JArray)seed["documents"]).Add(JObject.Parse("{'id':'DB1!2.1','parent_id':'DB1!2','name':'Budget','extension':'txt','class':'MEMO','author':'BOB','default_security':'private',"
                + "'user_trustees':[{'id':'BOB','access':'full_access'}],'group_trustees':[{'id':'LAWYERS','access':'read'}],'content':'numbers'}"));
            seed["groups"] = JArray.Parse("[{'id':'LAWYERS','full_name':'Lawyers','members':['ALICE','BOB']}]");
            seed["matters"]["BOB"] = new JArray("DB1!1");
            seed["user_settings"] = JObject.Parse("{'ALICE':{'grid_columns':{'document':['name','author','edit_date']},'mailbox_sync':true}}");
            seed["forms"] = JObject.Parse("{'visible_fields':{'edit_document':['name','author','class']}}");
            Directory.CreateDirectory(_data);
            string seedFile = Path.Combine(_data, "test-seed.json");
            File.WriteAllText(seedFile, seed.ToString());
            var args = new[] { "--port", port.ToString(), "--data", Path.Combine(_data, "state"), "--seed", seedFile };
            new Thread(() => WorkServer.Program.Main(args)) { IsBackground = true }.Start();

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WServerMgr.ServersKey + "\\" + ServerName))
            {
                key.SetValue("Url", Url);
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(WAppToken.SignInKey))
            {
                _userSignIn = new[] { key?.GetValue("User") as string, key?.GetValue("Password") as string };
            }
            SetSignIn("ALICE", "alice-pw");
            for (int i = 0; i < 100 && !Answers(); i++)
            {
                Thread.Sleep(100);
            }
            WServerMgr.Instance.Clear();
            Server = WServerMgr.Instance.AllServers.ItemByID(ServerName);
            Server.AutoLogin(out int code, out string error, true);
            if (code != 0)
            {
                throw new InvalidOperationException("sign-in failed: " + error);
            }
        }

        public string Url { get; }

        public IWWeldaVoServer Server { get; }

        private bool Answers()
        {
            try
            {
                WebRequest.Create(Url).GetResponse().Close();
                return true;
            }
            catch (WebException e)
            {
                return e.Response != null;
            }
        }

        private static void SetSignIn(string user, string password)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WAppToken.SignInKey))
            {
                key.SetValue("User", user);
                key.SetValue("Password", password);
            }
        }

        public void Admin(string what)
        {
            using (var web = new WebClient())
            {
                web.UploadString(Url + "admin/" + what, string.Empty);
            }
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(WServerMgr.ServersKey + "\\" + ServerName, false);
            Registry.CurrentUser.DeleteSubKeyTree(WAppToken.SignInKey, false);
            if (_userSignIn[0] != null)
            {
                SetSignIn(_userSignIn[0], _userSignIn[1]);
            }
            WServerMgr.Instance.Clear();
            try
            {
                Directory.Delete(_data, true);
            }
            catch (IOException)
            {
                // The server may still hold a file open; the temp folder is left.
            }
        }
    }
}
