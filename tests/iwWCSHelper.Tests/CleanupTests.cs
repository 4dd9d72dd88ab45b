using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Text;
using Interop.MIVONOR;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

namespace iwWCSHelper.Tests
{
    /// <summary>
    /// iwWCSHelper.exe's runs on a mailbox (WELDAVO_MAILBOX) whose root holds search
    /// folders with names stored packed, as the mail client keeps the broken ones.
    /// </summary>
    public class CleanupTests : IDisposable
    {
        private const string ConfigKey = @"SOFTWARE\weldaVo\Work\10.0\WCS\Config";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "iwWCSHelper-" + Guid.NewGuid().ToString("N"));

        public CleanupTests()
        {
            Environment.SetEnvironmentVariable("WELDAVO_MAILBOX", _root);
            // Gone rather than emptied: Mono keeps a key it has open as it was, and the helper writes it in its own process.
            Registry.CurrentUser.DeleteSubKeyTree(ConfigKey, false);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>The name's ANSI bytes read as UTF-16 (two letters a character), padded to an even length.</summary>
        private static string Packed(string name) => Encoding.Unicode.GetString(Encoding.ASCII.GetBytes(name.Length % 2 == 0 ? name : name + "\0"));

        /// <summary>Runs iwWCSHelper.exe and waits, as the filing service does.</summary>
        private static void RunHelper()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iwWCSHelper.exe");
            using (Process helper = Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false }))
            {
                Assert.True(helper.WaitForExit(60000));
            }
        }

        private static object Completed() => Registry.CurrentUser.OpenSubKey(ConfigKey)?.GetValue("SearchFolderCleanupCompleted");

        [Fact]
        public void RemovesPackedNameSearchFoldersAndRecordsCompletionOnTheRunThatFindsNone()
        {
            var session = new MAPIExSession();
            session.Logon(null, null, true);
            MAPIExFolder root = session.DefaultStore.GetDefaultFolder(MAPIExDefaultFolders.Inbox).GetParentFolder().GetParentFolder();
            foreach (string name in new[] { "imWCSInboxFiler", "imWCSRetryFiler", "WCSE_SFMailboxSync", "iManQueuedSearchFolder2" })
            {
                root.CreateFolder(Packed(name), 2);
            }
            root.CreateFolder("imWCSInboxFiler", 2);
            root.CreateFolder(Packed("Saved search"), 2);
            MAPIFolder rootView = new Application().GetNamespace("MAPI").GetFolderFromID(root.EntryId);

            RunHelper();

            string[] left = rootView.Folders.Cast<MAPIFolder>().Select(f => f.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            Assert.Equal(new[] { "Top of Information Store", "imWCSInboxFiler", Packed("Saved search") }.OrderBy(n => n, StringComparer.Ordinal), left);
            Assert.Null(Completed());

            RunHelper();

            Assert.Equal(1, Completed());
            Assert.Equal(3, rootView.Folders.Cast<MAPIFolder>().Count());
        }
    }
}
