using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using dalveMex;
using Interop.MIVONOR;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using weldaVo.TestSupport;

namespace iwWCS.Tests
{
    /// <summary>
    /// What the filing service works on: a mailbox (WELDAVO_MAILBOX), the work and settings folders
    /// (XDG_DATA_HOME, XDG_CONFIG_HOME, with imEMM.config) and the credential store in a temp
    /// folder; the document-server stand-in (tests/Shared) registered behind a ThrottlingProxy
    /// (the WCS keys are cleared before and after). The config reader, plug-in host and notification window are
    /// made as Main makes them; Run then runs a FilerMonitor as Main does.
    /// </summary>
    public sealed class WcsStandIn : WorkServerStandIn
    {
        public new const string ServerName = "WcsTests";
        private const string WcsKey = @"SOFTWARE\weldaVo\Work\10.0\WCS";
        private readonly NotifyWindow _window = new NotifyWindow();
        private string _token;

        public WcsStandIn() : base(ServerName, MailboxSyncSeed(), Folders(Path.Combine(Path.GetTempPath(), "iwWCS-" + Guid.NewGuid().ToString("N"))))
        {
            int proxyPort = FreePort();
            Proxy = new ThrottlingProxy(proxyPort, Url);
            Register($"http://localhost:{proxyPort}/");

            Directory.CreateDirectory(Path.Combine(Mailbox, "Mailbox"));
            File.WriteAllText(Path.Combine(Mailbox, "Mailbox", "store.json"),
                "{\"DisplayName\":\"Mailbox\",\"IsDefault\":true,\"OwnerName\":\"Alice Example\",\"OwnerSmtpAddress\":\"alice@example.test\"}");
            MAPIExSession session = Logon();
            StoreId = session.DefaultStore.EntryId;

            string configs = Path.Combine(Root, "config", "weldaVo", "Work", "Configs");
            Directory.CreateDirectory(configs);
            File.WriteAllText(Path.Combine(configs, "imEMM.config"), "{ \"wcs_config\": { \"EnableMappedFolder\": \"true\", \"ProcessMappedFoldersOnStartup\": \"true\","
                + " \"EnableInboxFiler\": \"true\", \"InboxFilerInterval\": \"2\", \"EnableMailboxSync\": \"true\", \"EnableReconciliation\": 1, \"BuildSearchKeyIndex\": 1 } }");
            ConfigFileReader.Startup();
            WCSPluginLoader.LoadPlugIns();
            Task.Run(() => _window.CreateNotificationWindow()).Wait();
        }

        /// <summary>Points the mailbox, the work and settings folders and the credential store into the root; clears the WCS keys.</summary>
        private static string Folders(string root)
        {
            Environment.SetEnvironmentVariable("WELDAVO_MAILBOX", Path.Combine(root, "mailbox"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("CREDENTIAL_STORE", Path.Combine(root, "credentials"));
            Registry.CurrentUser.DeleteSubKeyTree(WcsKey, false);
            return root;
        }

        /// <summary>The seed with the e-mail domain, mailbox sync on for ALICE and an e-mail filed to her by someone else.</summary>
        private static JObject MailboxSyncSeed()
        {
            JObject seed = Seed();
            seed["config"]["im.email.domain"] = "files.example.test";
            seed["user_settings"] = new JObject { ["ALICE"] = new JObject { ["mailbox_sync"] = true } };
            // Filed by someone else an hour ago, to ALICE: mailbox sync marks her copy.
            ((JArray)seed["documents"]).Add(new JObject
            {
                ["id"] = SyncedDocument, ["parent_id"] = "DB1!2", ["name"] = "Synced reply", ["wstype"] = "email", ["extension"] = "msg", ["class"] = "E-MAIL",
                ["author"] = "CAROL", ["operator"] = "CAROL", ["msg_id"] = "<syncedreply@example.test>", ["from"] = "carol@example.test",
                ["to"] = "alice@example.test", ["sent_date"] = DateTime.UtcNow.AddHours(-1), ["content"] = "Synced reply."
            });
            // Filed without its message id: mailbox sync finds her copy by subject and sender.
            ((JArray)seed["documents"]).Add(new JObject
            {
                ["id"] = SubjectSyncedDocument, ["parent_id"] = "DB1!2", ["name"] = "Synced by subject", ["wstype"] = "email", ["extension"] = "msg", ["class"] = "E-MAIL",
                ["author"] = "BOB", ["operator"] = "BOB", ["from"] = "bob@example.test", ["to"] = "alice@example.test", ["sent_date"] = SubjectSyncedSent, ["content"] = "Synced by subject."
            });
            // Filed by someone else, to ALICE, like the first: for a sync whose path lookups fail.
            ((JArray)seed["documents"]).Add(new JObject
            {
                ["id"] = "DB1!42.1", ["parent_id"] = "DB1!2", ["name"] = "Path later", ["wstype"] = "email", ["extension"] = "msg", ["class"] = "E-MAIL",
                ["author"] = "CAROL", ["operator"] = "CAROL", ["msg_id"] = "<pathlater@example.test>", ["from"] = "carol@example.test",
                ["to"] = "alice@example.test", ["sent_date"] = DateTime.UtcNow.AddHours(-1), ["content"] = "Path later."
            });
            return seed;
        }

        public string Mailbox => Path.Combine(Root, "mailbox");

        public string StoreId { get; }

        public ThrottlingProxy Proxy { get; }

        public const string SyncedDocument = "DB1!40.1";

        public const string SubjectSyncedDocument = "DB1!41.1";

        /// <summary>When the document filed without its message id was sent.</summary>
        public static readonly DateTime SubjectSyncedSent = DateTime.UtcNow.AddHours(-2);

        /// <summary>The filing service's database of marking requests.</summary>
        public string WcsDatabase => Path.Combine(Root, "data", "weldaVo", "Work", "WCS", "imanWCSDB.DB");

        public string SearchKeyMap => Path.Combine(Root, "data", "weldaVo", "Work", "WCS", "SearchKeyMap", "SearchKeyMap.json");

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

        /// <summary>Drops a message to the recipients into the Inbox, sent a day ago unless sent is given.</summary>
        public void Deliver(string subject, string to, DateTime? sent = null)
        {
            Deliver(Path.Combine(Mailbox, "Mailbox", "IPM_SUBTREE", "Inbox"), subject, to, sent);
        }

        private static void Deliver(string dir, string subject, string to, DateTime? sent = null)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, Guid.NewGuid().ToString("N") + ".eml"),
                "From: Bob Sender <bob@example.test>\r\nTo: " + to + "\r\nSubject: " + subject
                + "\r\nMessage-ID: <" + subject.Replace(" ", "").ToLowerInvariant() + "@example.test>\r\nDate: " + (sent ?? DateTime.UtcNow.AddDays(-1)).ToString("r")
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

        /// <summary>Clears the time of the last mailbox sync, so that the next one asks the server for every candidate.</summary>
        public void ForgetMailboxSync()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(WcsKey + "\\Config\\" + ServerName, true))
            {
                key?.DeleteValue("MailboxLastSync", false);
            }
        }

        /// <summary>Whether a mailbox sync has recorded its time.</summary>
        public bool MailboxSynced() => Registry.CurrentUser.OpenSubKey(WcsKey + "\\Config\\" + ServerName)?.GetValue("MailboxLastSync") != null;

        /// <summary>Waits (at most seconds) until the job has a new completion time.</summary>
        public bool WaitForRun(string job, int seconds = 30)
        {
            return Wait.Until(() => Registry.CurrentUser.OpenSubKey(WcsKey + "\\ServiceTimes")?.GetValue(job) != null, seconds * 1000);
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
            Wait.Until(() => Scheduler.Instance.GetOutlookLogonStatus(), 5000);
            during?.Invoke(monitor);
            bool held = Wait.Until(() => done() || running.IsCompleted, seconds * 1000) && done();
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
            var request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.Headers["X-Auth-Token"] = _token ?? (_token = Login());
            request.Method = method;
            if (body != null)
            {
                request.ContentType = "application/json";
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
                using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        public override void Dispose()
        {
            _window.DestroyNotificationWindow();
            _notices.ForEach(Marshal.FreeHGlobal);
            ConfigFileReader.Shutdown();
            Registry.CurrentUser.DeleteSubKeyTree(WcsKey, false);
            base.Dispose();
        }
    }
}
