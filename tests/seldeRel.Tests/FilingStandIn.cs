using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Com.weldaVo.iwSingleton;
using Interop.MIVONOR;
using Microsoft.Win32;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace seldeRel.Tests
{
    /// <summary>
    /// What the filing engine works on: a mailbox seeded from .eml files (WELDAVO_MAILBOX), the
    /// work and settings folders (XDG_DATA_HOME, XDG_CONFIG_HOME) and the credential store, all
    /// in a temp folder, and the document-server stand-in started once in this process. HKCU
    /// points the server manager and the sign-in at it and gets the user's own values back at
    /// the end.
    /// </summary>
    public sealed class FilingStandIn : IDisposable
    {
        public const string ServerName = "FilingTests";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "seldeRel-" + Guid.NewGuid().ToString("N"));
        private readonly string[] _userSignIn;

        public FilingStandIn()
        {
            Environment.SetEnvironmentVariable("WELDAVO_MAILBOX", Path.Combine(_root, "mailbox"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
            Environment.SetEnvironmentVariable("CREDENTIAL_STORE", Path.Combine(_root, "credentials"));

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "stubs", "WorkServer", "seed.json")))
            {
                repo = Path.GetDirectoryName(repo);
            }
            var args = new[] { "--port", port.ToString(), "--data", Path.Combine(_root, "server"), "--seed", Path.Combine(repo, "stubs", "WorkServer", "seed.json") };
            new Thread(() => WorkServer.Program.Main(args)) { IsBackground = true }.Start();

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WServerMgr.ServersKey + "\\" + ServerName))
            {
                key.SetValue("Url", Url);
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WAppToken.SignInKey))
            {
                _userSignIn = new[] { key.GetValue("User") as string, key.GetValue("Password") as string };
                key.SetValue("User", "ALICE");
                key.SetValue("Password", "alice-pw");
            }
            WServerMgr.Instance.Clear();
            Server = WServerMgr.Instance.GetServerByServerName(ServerName);
            for (int i = 0; i < 100 && Server.LastReachableStatus != IWEnumLastReachableStatus.IW_REACH_SERVER_LAST_ONLINE; i++)
            {
                Thread.Sleep(100);
                Server.RecheckConnection();
            }
            Server.AutoLogin(out int _, out string error, true);
            if (!Server.Connected)
            {
                throw new InvalidOperationException("sign-in at the stand-in failed: " + error);
            }
        }

        public string Url { get; }

        public IWWeldaVoServer Server { get; }

        public string Inbox => Path.Combine(_root, "mailbox", "Mailbox", MailboxFolder("Inbox"));

        private static string MailboxFolder(string name) => Path.Combine("IPM_SUBTREE", name);

        /// <summary>Drops an .eml into the Inbox; the mailbox makes it a message at its next look.</summary>
        public string SeedMessage(string subject)
        {
            string messageId = Guid.NewGuid().ToString("N") + "@example.test";
            Directory.CreateDirectory(Inbox);
            File.WriteAllText(Path.Combine(Inbox, Guid.NewGuid().ToString("N") + ".eml"),
                "From: Bob Sender <bob@example.test>\r\nTo: Alice Example <alice@example.test>\r\nSubject: " + subject +
                "\r\nMessage-ID: <" + messageId + ">\r\nDate: Mon, 7 Dec 2026 10:00:00 +0000\r\nContent-Type: text/plain\r\n\r\nAbout " + subject + ".\r\n");
            return "<" + messageId + ">";
        }

        public MAPIExSession Logon()
        {
            var session = new MAPIExSession();
            session.Logon(null, null, true);
            return session;
        }

        /// <summary>The Inbox message of this subject, opened from its store.</summary>
        public MAPIExMessage Message(MAPIExSession session, string subject)
        {
            MAPIExCursor cursor = null;
            object[] messages = (object[])session.DefaultStore.GetDefaultFolder(MAPIExDefaultFolders.Inbox).GetUnfiledItems(null, null, null, null, 1000, ref cursor, false, false);
            string entryId = messages.Cast<MAPIExMessage>().Single(m => m.Subject == subject).EntryId;
            return session.DefaultStore.OpenMessage(entryId);
        }

        public IWFolder Folder(string id) => Server.RestAgency.FolderAgent.GetFolder("DB1", id);

        /// <summary>The e-mails filed directly in the folder, as the server lists them.</summary>
        public IWDocument[] EmailsIn(string folderId)
        {
            var filters = new Dictionary<string, object> { ["container_id"] = folderId, ["include_tree"] = "false", ["email_only"] = "true" };
            return Server.RestAgency.DocumentAgent.SearchDocuments("DB1", filters, 0, out bool _, null);
        }

        public void Dispose()
        {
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
