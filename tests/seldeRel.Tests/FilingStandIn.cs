using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Interop.MIVONOR;
using weldaVo.IWInterfaces;
using weldaVo.TestSupport;

namespace seldeRel.Tests
{
    /// <summary>
    /// What the filing engine works on: a mailbox seeded from .eml files (WELDAVO_MAILBOX), the
    /// work and settings folders (XDG_DATA_HOME, XDG_CONFIG_HOME) and the credential store, all
    /// in a temp folder, and the document-server stand-in (tests/Shared) with its server object
    /// signed in.
    /// </summary>
    public sealed class FilingStandIn : WorkServerStandIn
    {
        public new const string ServerName = "FilingTests";

        public FilingStandIn() : base(ServerName, null, Folders(Path.Combine(Path.GetTempPath(), "seldeRel-" + Guid.NewGuid().ToString("N"))))
        {
            SignInServer();
        }

        /// <summary>Points the mailbox, the work and settings folders and the credential store into the root.</summary>
        private static string Folders(string root)
        {
            Environment.SetEnvironmentVariable("WELDAVO_MAILBOX", Path.Combine(root, "mailbox"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("CREDENTIAL_STORE", Path.Combine(root, "credentials"));
            return root;
        }

        public string Inbox => Path.Combine(Root, "mailbox", "Mailbox", MailboxFolder("Inbox"));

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
    }
}
