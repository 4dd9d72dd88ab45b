using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Com.weldaVo.iwSingleton;
using dalveMex;
using Interop.MIVONOR;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace iwWCS.Tests
{
    /// <summary>
    /// What the filing service works on: a mailbox (WELDAVO_MAILBOX), the work and settings folders
    /// (XDG_DATA_HOME, XDG_CONFIG_HOME, with imEMM.config) and the credential store in a temp
    /// folder; the document-server stand-in started in this process behind a ThrottlingProxy; HKCU
    /// pointing the server manager and the sign-in at it (the user's own sign-in comes back at the
    /// end, the WCS keys are cleared). The config reader, plug-in host and notification window are
    /// made as Main makes them; Run then runs a FilerMonitor as Main does.
    /// </summary>
    public sealed class WcsStandIn : IDisposable
    {
        public const string ServerName = "WcsTests";
        private const string WcsKey = @"SOFTWARE\weldaVo\Work\10.0\WCS";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "iwWCS-" + Guid.NewGuid().ToString("N"));
        private readonly string[] _userSignIn;
        private readonly NotifyWindow _window = new NotifyWindow();
        private readonly string _serverUrl;
        private string _token;

        public WcsStandIn()
        {
            Environment.SetEnvironmentVariable("WELDAVO_MAILBOX", Mailbox);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
            Environment.SetEnvironmentVariable("CREDENTIAL_STORE", Path.Combine(_root, "credentials"));
            Registry.CurrentUser.DeleteSubKeyTree(WcsKey, false);

            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "stubs", "WorkServer", "seed.json")))
            {
                repo = Path.GetDirectoryName(repo);
            }
            JObject seed = JObject.Parse(File.ReadAllText(Path.Combine(repo, "stubs", "WorkServer", "seed.json")));
            seed["config"]["im.email.domain"] = "files.example.test";
            seed["user_settings"] = new JObject { ["ALICE"] = new JObject { ["mailbox_sync"] = true } };
            // Filed by someone else an hour ago, to ALICE: mailbox sync marks her copy.
            ((JArray)seed["documents"]).Add(new JObject
            {
                ["id"] = SyncedDocument, ["parent_id"] = "DB1!2", ["name"] = "Synced reply", ["wstype"] = "email", ["extension"] = "msg", ["class"] = "E-MAIL",
                ["author"] = "CAROL", ["operator"] = "CAROL", ["msg_id"] = "<syncedreply@example.test>", ["from"] = "carol@example.test",
                ["to"] = "alice@example.test", ["sent_date"] = DateTime.UtcNow.AddHours(-1), ["content"] = "Synced reply."
            });
            Directory.CreateDirectory(_root);
            File.WriteAllText(Path.Combine(_root, "seed.json"), seed.ToString());
            int port = FreePort();
            _serverUrl = $"http://127.0.0.1:{port}/";
            var args = new[] { "--port", port.ToString(), "--data", Path.Combine(_root, "server"), "--seed", Path.Combine(_root, "seed.json") };
            new Thread(() => WorkServer.Program.Main(args)) { IsBackground = true }.Start();
            int proxyPort = FreePort();
            Proxy = new ThrottlingProxy(proxyPort, _serverUrl);

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WServerMgr.ServersKey + "\\" + ServerName))
            {
                key.SetValue("Url", $"http://localhost:{proxyPort}/");
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WAppToken.SignInKey))
            {
                _userSignIn = new[] { key.GetValue("User") as string, key.GetValue("Password") as string };
                key.SetValue("User", "ALICE");
                key.SetValue("Password", "alice-pw");
            }
            WServerMgr.Instance.Clear();
            for (int i = 0; _token == null; i++)
            {
                try
                {
                    Api("GET", "work/api/v2/customers/1/libraries", null);
                }
                catch (WebException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }

            Directory.CreateDirectory(Path.Combine(Mailbox, "Mailbox"));
            File.WriteAllText(Path.Combine(Mailbox, "Mailbox", "store.json"),
                "{\"DisplayName\":\"Mailbox\",\"IsDefault\":true,\"OwnerName\":\"Alice Example\",\"OwnerSmtpAddress\":\"alice@example.test\"}");
            MAPIExSession session = Logon();
            StoreId = session.DefaultStore.EntryId;

            string configs = Path.Combine(_root, "config", "weldaVo", "Work", "Configs");
            Directory.CreateDirectory(configs);
            File.WriteAllText(Path.Combine(configs, "imEMM.config"), "{ \"wcs_config\": { \"EnableMappedFolder\": \"true\", \"ProcessMappedFoldersOnStartup\": \"true\","
                + " \"EnableInboxFiler\": \"true\", \"InboxFilerInterval\": \"2\", \"EnableMailboxSync\": \"true\", \"EnableReconciliation\": 1, \"BuildSearchKeyIndex\": 1 } }");
            ConfigFileReader.Startup();
            WCSPluginLoader.LoadPlugIns();
            Task.Run(() => _window.CreateNotificationWindow()).Wait();
        }

        public string Mailbox => Path.Combine(_root, "mailbox");

        public string StoreId { get; }

        public ThrottlingProxy Proxy { get; }

        public const string SyncedDocument = "DB1!40.1";

        public IWWeldaVoServer Server => WServerMgr.Instance.GetServerByServerName(ServerName);

        /// <summary>The filing service's database of marking requests.</summary>
        public string WcsDatabase => Path.Combine(_root, "data", "weldaVo", "Work", "WCS", "imanWCSDB.DB");

        public string SearchKeyMap => Path.Combine(_root, "data", "weldaVo", "Work", "WCS", "SearchKeyMap", "SearchKeyMap.json");

        /// <summary>The folder the mapped folders file to (DB1!2 of the seed).</summary>
        public const string WorkFolder = "2";

        public MAPIExSession Logon()
        {
            var session = new MAPIExSession();
            session.Logon(null, null, true);
            return session;
        }

        /// <summary>
        /// Makes a mail folder under the top of the store holding one message per subject (sent a
        /// day ago, each with the Message-ID "&lt;subject&gt;" in lower case without spaces); gives its entry ID.
        /// </summary>
        public string MailFolder(string name, params string[] subjects)
        {
            string dir = Path.Combine(Mailbox, "Mailbox", "IPM_SUBTREE", name);
            Directory.CreateDirectory(dir);
            foreach (string subject in subjects)
            {
                Deliver(dir, subject, "Alice Example <alice@example.test>");
            }
            MAPIExSession session = Logon();
            return session.DefaultStore.GetDefaultFolder(MAPIExDefaultFolders.Inbox).GetParentFolder().CreateFolder(name, 1).EntryId;
        }

        /// <summary>Drops a message to the recipients into the Inbox.</summary>
        public void Deliver(string subject, string to)
        {
            Deliver(Path.Combine(Mailbox, "Mailbox", "IPM_SUBTREE", "Inbox"), subject, to);
        }

        private static void Deliver(string dir, string subject, string to)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, Guid.NewGuid().ToString("N") + ".eml"),
                "From: Bob Sender <bob@example.test>\r\nTo: " + to + "\r\nSubject: " + subject
                + "\r\nMessage-ID: <" + subject.Replace(" ", "").ToLowerInvariant() + "@example.test>\r\nDate: " + DateTime.UtcNow.AddDays(-1).ToString("r")
                + "\r\nContent-Type: text/plain\r\n\r\nAbout " + subject + ".\r\n");
        }

        /// <summary>Links the mail folder to the work folder for ALICE on the server (a mapped folder).</summary>
        public void MapFolder(string folderEntryId)
        {
            Api("POST", "work/api/v2/customers/1/libraries/DB1/filing-folders", new JObject
            {
                ["folder_id"] = WorkFolder, ["mailbox_folder_id"] = folderEntryId, ["mailbox_id"] = StoreId, ["enabled"] = "Y", ["filing_option"] = 0
            });
        }

        /// <summary>The stored record of the message with this subject, read afresh; null when there is none.</summary>
        public JObject Message(string subject)
        {
            foreach (string file in Directory.GetFiles(Path.Combine(Mailbox, "Mailbox"), "*.json", SearchOption.AllDirectories))
            {
                try
                {
                    JObject record = JObject.Parse(File.ReadAllText(file));
                    if ((string)record["Subject"] == subject && record["Associated"]?.Value<bool>() != true)
                    {
                        return record;
                    }
                }
                catch (IOException)
                {
                    // Being written: read again next time.
                }
                catch (Newtonsoft.Json.JsonException)
                {
                }
            }
            return null;
        }

        /// <summary>The stored message of this subject, opened in the session.</summary>
        public MAPIExMessage OpenMessage(MAPIExSession session, string subject) => session.DefaultStore.OpenMessage((string)Message(subject)["EntryId"]);

        /// <summary>
        /// Forgets the mailbox lock that the mapped folder runs leave (its last run was long ago), so
        /// that the next full run is not skipped as "processed recently".
        /// </summary>
        public void ClearMailboxLock()
        {
            foreach (string file in Directory.GetFiles(Path.Combine(Mailbox, "Mailbox"), "*.json", SearchOption.AllDirectories))
            {
                if (File.ReadAllText(file).Contains("IPM.Note.imFolderInUse"))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>Clears the completion time the service keeps for a job, so that it is due.</summary>
        public void ForgetLastRun(string job)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(WcsKey + "\\ServiceTimes", true))
            {
                key?.DeleteValue(job, false);
            }
        }

        /// <summary>Waits (at most seconds) until the job has a new completion time.</summary>
        public bool WaitForRun(string job, int seconds = 30)
        {
            return Until(() => Registry.CurrentUser.OpenSubKey(WcsKey + "\\ServiceTimes")?.GetValue(job) != null, seconds);
        }

        public static bool Until(Func<bool> done, int seconds)
        {
            for (var until = DateTime.Now.AddSeconds(seconds); !done(); Thread.Sleep(200))
            {
                if (DateTime.Now > until)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tells the service's window, as the mail client's add-in does (WM_COPYDATA with the JSON of
        /// a DirtyFolderStub), that the mapped mail folder got new mail. The data stays allocated
        /// until the stand-in is disposed.
        /// </summary>
        public void PostDirtyFolder(string folderEntryId, string folderName)
        {
            string json = new JObject
            {
                ["ServerURL"] = Server.RestUrl, ["DatabaseName"] = "DB1", ["StoreEntryId"] = StoreId, ["FolderEntryId"] = folderEntryId,
                ["WorkFolderId"] = WorkFolder, ["FolderName"] = folderName, ["MailboxOwner"] = "ALICE"
            }.ToString();
            IntPtr text = Marshal.StringToHGlobalUni(json);
            IntPtr data = Marshal.AllocHGlobal(IntPtr.Size * 3);
            Marshal.WriteIntPtr(data, IntPtr.Zero);
            Marshal.WriteInt32(data, IntPtr.Size, json.Length * 2);
            Marshal.WriteIntPtr(data, IntPtr.Size * 2, text);
            _notices.Add(text);
            _notices.Add(data);
            Post(NotifyWindow.WM_COPYDATA, data);
        }

        private readonly System.Collections.Generic.List<IntPtr> _notices = new System.Collections.Generic.List<IntPtr>();

        public string FilingStatus(string subject) => (string)Message(subject)?["NamedProps"]?["AppFiling"]?["FilingStatus"];

        public string DocumentId(string subject) => (string)Message(subject)?["NamedProps"]?["AppFiling"]?["FilingDocumentID"];

        /// <summary>The server's profile of a document; null when it has none of that ID.</summary>
        public JObject Document(string id)
        {
            try
            {
                return (JObject)Api("GET", "work/api/v2/customers/1/libraries/DB1/documents/" + id, null)["data"];
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs a FilerMonitor as Main does, calls during once it runs, and waits (at most seconds)
        /// until done holds; then the mail client logs off (the notification window's message) and
        /// the monitor is cleaned up. Gives whether done held.
        /// </summary>
        public bool Run(Action<FilerMonitor> during, Func<bool> done, int seconds = 30)
        {
            Scheduler.ResetForUnitTest();
            var monitor = new FilerMonitor();
            Task running = Task.Run(() => monitor.Monitor());
            // The jobs need the mail client's logon, which the monitor takes first.
            Until(() => Scheduler.Instance.GetOutlookLogonStatus(), 5);
            during?.Invoke(monitor);
            bool held = Until(() => done() || running.IsCompleted, seconds) && done();
            Post(NotifyWindow.WM_OUTLOOK_LOGOFF, IntPtr.Zero);
            running.Wait(TimeSpan.FromSeconds(60));
            monitor.Cleanup();
            return held;
        }

        /// <summary>Posts a notice to the filing service's window, as the mail client's add-in does.</summary>
        public void Post(uint message, IntPtr lParam)
        {
            NativeMethods.PostMessage(NativeMethods.FindWindow(WcsNotify.WindowClass, WcsNotify.WindowTitle), message, IntPtr.Zero, lParam);
        }

        public JObject Api(string method, string path, JObject body)
        {
            if (_token == null)
            {
                var login = (HttpWebRequest)WebRequest.Create(_serverUrl + "work/api/v2/session/login");
                Send(login, "POST", new JObject { ["user_id"] = "ALICE", ["password"] = "alice-pw" });
                using (var response = login.GetResponse())
                {
                    _token = response.Headers["X-Auth-Token"];
                }
            }
            var request = (HttpWebRequest)WebRequest.Create(_serverUrl + path);
            request.Headers["X-Auth-Token"] = _token;
            Send(request, method, body);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        private static void Send(HttpWebRequest request, string method, JObject body)
        {
            request.Method = method;
            if (body != null)
            {
                request.ContentType = "application/json";
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
                using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            _window.DestroyNotificationWindow();
            _notices.ForEach(Marshal.FreeHGlobal);
            ConfigFileReader.Shutdown();
            Registry.CurrentUser.DeleteSubKeyTree(WcsKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(WServerMgr.ServersKey + "\\" + ServerName, false);
            Registry.CurrentUser.DeleteSubKeyTree(WAppToken.SignInKey, false);
            if (_userSignIn[0] != null)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WAppToken.SignInKey))
                {
                    key.SetValue("User", _userSignIn[0]);
                    key.SetValue("Password", _userSignIn[1] ?? string.Empty);
                }
            }
            WServerMgr.Instance.Clear();
            try
            {
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
                // The server may still hold a file open; the temp folder is left.
            }
        }
    }
}
