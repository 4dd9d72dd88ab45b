/*
 * Runs each WBaseCommand subclass through Run, which subscribes to ExecuteFailed, initializes the
 * command with context items and returns Execute's result, 0 on success and -1 on failure. Context
 * items come from the LinkStandIn fixture's Select, which names objects of its own library by id,
 * or are built by hand. Commands hand results back through the same context, read here as JSON
 * under weldaVo.ExtendedData. The fixture records process starts instead of running them, so
 * TakeStarted shows which files, links or drafts a command opened. Files left in the user's
 * Downloads folder and draft folders are deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Com.weldaVo.iwCommandUtilities;
using Microsoft.Win32;
using Newtonsoft.Json;
using OfficeStandIn;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using Xunit;

namespace weldaVo.iwCommands.Tests
{
    /// <summary>
    /// The commands links run, each against the document-server stand-in: what it fetches,
    /// downloads, changes on the server and starts, and how it fails on bad input.
    /// </summary>
    public class CommandTests : IClassFixture<LinkStandIn>, IDisposable
    {
        /// <summary>
        /// One fixture, with one library, is shared by all tests of this class; documents changed
        /// by one test stay changed for later tests.
        /// </summary>
        private readonly LinkStandIn _s;
        /// <summary>
        /// The web download and the PDF-and-zip commands write here, and the tests expect exact
        /// file names in this folder.
        /// </summary>
        private readonly string _downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        /// <summary>
        /// Files made outside the fixture's own folders, deleted in Dispose.
        /// </summary>
        private readonly List<string> _made = new List<string>();

        public CommandTests(LinkStandIn stand)
        {
            _s = stand;
            // TakeStarted clears the record, so each test sees only the starts its own commands
            // make.
            _s.TakeStarted();
        }

        public void Dispose()
        {
            // File.Delete does not throw for a file that is already gone, so a test may list a
            // path it deleted itself.
            _made.ForEach(File.Delete);
            // The whole folder of each draft is removed; DeleteTree ignores IOException, so a file
            // still open only leaves its folder behind.
            _drafts.ForEach(d => LinkStandIn.DeleteTree(Path.GetDirectoryName(d)));
        }

        private readonly List<string> _drafts = new List<string>();

        /// <summary>The text of the one e-mail draft the command started.</summary>
        private string Draft()
        {
            // Fails unless the command started exactly one thing, which these tests expect to be
            // the draft file.
            string draft = Assert.Single(_s.TakeStarted());
            _drafts.Add(draft);
            return File.ReadAllText(draft);
        }

        /// <summary>
        /// Each call creates a new command, so handlers never pile up; with failures left null, the
        /// errors raised are ignored.
        /// </summary>
        private int Run(WBaseCommand command, IWContextItems context, List<Exception> failures = null)
        {
            command.ExecuteFailed += (sender, e) => failures?.Add(e.Error);
            command.Initialize(context);
            return command.Execute();
        }

        /// <summary>
        /// Throws an invalid cast if the command stored something other than a string under that
        /// name.
        /// </summary>
        private static T Extended<T>(IWContextItems context) => JsonConvert.DeserializeObject<T>((string)context.ObjectByName("weldaVo.ExtendedData"));

        [Fact]
        public void ProtectedOpenDownloadsTheLocalCopyAndStartsItWithoutCheckingOut()
        {
            // The protected open has to succeed, start the file, and leave the document not
            // checked out.
            Assert.Equal(0, Run(new WProtectedFileOpenCmd(), _s.Select("!1.1")));

            string path = Assert.Single(_s.TakeStarted());
            Assert.Equal("Welcome to the document server stand-in.\n", File.ReadAllText(path));
            Assert.Equal(WDocumentManager.GetDocumentFullPath(_s.Document("!1.1"), null), path);
            Assert.Equal(_s.Library + "!1.1", WDocumentManager.GetWObjectFromPath(path).ID);
            Assert.False(_s.Document("!1.1").IsCheckedOut);
        }

        [Fact]
        public void OpenForEditingChecksOutAndCheckInUploadsTheChangedCopy()
        {
            // Open for editing checks the notes out; the first draft written locally is then
            // changed and checked in.
            Assert.Equal(0, Run(new WShellFileOpenCmd(), _s.Select("!5.1")));
            string path = Assert.Single(_s.TakeStarted());
            IWDocument held = _s.Document("!5.1");
            Assert.True(held.IsCheckedOut);
            Assert.Equal("ALICE", held.in_use_by);

            File.WriteAllText(path, "second draft");
            var context = _s.Select("!5.1");
            Assert.Equal(0, Run(new WFileCheckinCmd(), context));

            Assert.False(_s.Document("!5.1").IsCheckedOut);
            Assert.Equal(_s.Library + "!5.1", ((IWDocument)context.ObjectByName("weldaVo.UpdatedDocument")).ID);
            File.Delete(path);
            // After the local copy is deleted, a fresh download brings back the checked-in text,
            // which shows the check-in uploaded the file; the copy then counts as unchanged.
            Assert.Equal(0, Run(new WFileDownloadCmd(), _s.Select("!5.1")));
            Assert.Equal("second draft", File.ReadAllText(path));
            Assert.False(WDocumentManager.IsWorkSiteFileModified(path, null));
        }

        [Fact]
        public void OpenForEditingOpensADocumentAnotherUserHoldsReadOnly()
        {
            // BOB holds this memo; the open must still succeed, give a read-only copy and leave
            // BOB holding it.
            Assert.Equal(0, Run(new WShellFileOpenCmd(), _s.Select("!6.1")));

            string path = Assert.Single(_s.TakeStarted());
            Assert.True((File.GetAttributes(path) & FileAttributes.ReadOnly) != 0);
            Assert.Equal("BOB", _s.Document("!6.1").in_use_by);
        }

        [Fact]
        public void ReadOnlyOpenMarksTheCopyReadOnly()
        {
            Assert.Equal(0, Run(new WFileOpenReadonlyCmd(), _s.Select("!3.1")));

            string path = Assert.Single(_s.TakeStarted());
            Assert.True((File.GetAttributes(path) & FileAttributes.ReadOnly) != 0);
            Assert.False(_s.Document("!3.1").IsCheckedOut);
        }

        [Fact]
        public void PrintHandsTheCopyToThePrintVerb()
        {
            Assert.Equal(0, Run(new WShellFilePrintCmd(), _s.Select("!1.1")));

            // Started is read directly because TakeStarted keeps only file names and would lose
            // the verb.
            var started = Assert.Single(_s.Started);
            Assert.Equal("print", started.Verb);
            Assert.True(File.Exists(started.FileName));
        }

        [Fact]
        public void CheckOutReportsTheCopyAndAnUnchangedCheckInOnlyReleasesIt()
        {
            var context = _s.Select("!1.1");
            // Check-out starts nothing; the one local path comes back as a JSON string array under
            // ExtendedData.
            Assert.Equal(0, Run(new WFileCheckoutCmd(), context));

            string path = Assert.Single(Extended<string[]>(context));
            Assert.True(File.Exists(path));
            Assert.True(_s.Document("!1.1").IsCheckedOut);
            Assert.Empty(_s.TakeStarted());

            // The copy is unchanged, so the check-in releases the document and no new version
            // appears: the version stays 1.
            Assert.Equal(0, Run(new WFileCheckinCmd(), _s.Select("!1.1")));
            Assert.False(_s.Document("!1.1").IsCheckedOut);
            Assert.Equal(1, _s.Document("!1.1").VersionNumber);
        }

        [Fact]
        public void WebDownloadNamesCopiesLikeABrowser()
        {
            var first = _s.Select("!1.1");
            var second = _s.Select("!1.1");
            // Two downloads of the same document: the first is named Welcome.txt and the second
            // Welcome (1).txt, as a browser names a second copy.
            Assert.Equal(0, Run(new WWebDownloadCmd(), first));
            Assert.Equal(0, Run(new WWebDownloadCmd(), second));
            _made.AddRange(Extended<string[]>(first).Concat(Extended<string[]>(second)));

            Assert.Equal(Path.Combine(_downloads, "Welcome.txt"), Extended<string[]>(first)[0]);
            Assert.Equal(Path.Combine(_downloads, "Welcome (1).txt"), Extended<string[]>(second)[0]);
            // A downloaded copy is not linked back to its server object, so no object is found for
            // its path.
            Assert.Null(WDocumentManager.GetWObjectFromPath(_made[0]));
        }

        [Fact]
        public void BadSelectionsFailWithoutStartingAnything()
        {
            var failures = new List<Exception>();
            // The failures come in this order: a missing document gives FileNotFoundException, an
            // unknown server gives an error naming it, and an empty context gives
            // InvalidOperationException; each returns -1 and starts nothing.
            Assert.Equal(-1, Run(new WProtectedFileOpenCmd(), _s.Select("!99.1"), failures));
            // Built by hand because Select always uses this fixture's own server name.
            var unknownServer = new WContextItems();
            unknownServer.Add("weldaVo.SelectedWObjects", new WObjects { });
            ((WObjects)unknownServer.ObjectByName("weldaVo.SelectedWObjects")).AddItem(new WObject(_s.Library, _s.Library + "!1.1", "no-such-server"));
            Assert.Equal(-1, Run(new WProtectedFileOpenCmd(), unknownServer, failures));
            Assert.Equal(-1, Run(new WProtectedFileOpenCmd(), new WContextItems(), failures));

            Assert.IsType<FileNotFoundException>(failures[0]);
            Assert.Contains("no-such-server", failures[1].Message);
            Assert.IsType<InvalidOperationException>(failures[2]);
            Assert.Empty(_s.TakeStarted());
        }

        [Fact]
        public void CompareShowsWordsComparisonOfAVersionWithTheOneBefore()
        {
            // The original hooks are kept so that finally can restore them; they are static and
            // shared by the other tests.
            Func<string, Type> progId = VelveMexType.GetTypeFromProgID;
            Func<Type, object> create = VelveMexActivator.CreateInstance;
            WordApplication word = null;
            VelveMexType.GetTypeFromProgID = id => id == "Word.Application" ? typeof(WordApplication) : null;
            // Captures the Word object the command creates; other types still go to the original
            // activator.
            VelveMexActivator.CreateInstance = type => type == typeof(WordApplication) ? word = new WordApplication() : create(type);
            try
            {
                Assert.Equal(0, Run(new WDocCompareCmd(), _s.Select("!3.2")));
                Assert.True(word.Visible);
                string[] lines = ((WordDocument)word.ActiveDocument).TextLines;
                Assert.Equal("Parties", lines[0]);
                Assert.Contains("[-Term one year-]", lines);
                Assert.Contains("[+Term two years+]", lines);

                // A document with only one version fails; so does a compare when no Word ProgID
                // resolves.
                Assert.Equal(-1, Run(new WDocCompareCmd(), _s.Select("!1.1")));
                VelveMexType.GetTypeFromProgID = id => null;
                Assert.Equal(-1, Run(new WDocCompareCmd(), _s.Select("!3.2")));
            }
            finally
            {
                VelveMexType.GetTypeFromProgID = progId;
                VelveMexActivator.CreateInstance = create;
            }
        }

        [Fact]
        public void ConvertToPdfAndZipConvertsWordDocumentsAndKeepsOtherFiles()
        {
            Func<string, Type> progId = VelveMexType.GetTypeFromProgID;
            // Only the ProgID is replaced here; the unchanged activator then creates the Word
            // object from the returned type.
            VelveMexType.GetTypeFromProgID = id => id == "Word.Application" ? typeof(WordApplication) : null;
            try
            {
                var context = _s.Select("!3.2", "!1.1");
                Assert.Equal(0, Run(new WConvertToPDFAndZIPCmd(), context));
                string zip = Extended<string>(context);
                _made.Add(zip);

                // Takes the zip's path without its extension, up to the first space, so a name
                // with a numbered suffix also matches; for example …\Downloads\Documents (2).zip
                // becomes …\Downloads\Documents.
                Assert.Equal(Path.Combine(_downloads, "Documents"), Path.Combine(Path.GetDirectoryName(zip), Path.GetFileNameWithoutExtension(zip)).Split(' ')[0]);
                using (ZipArchive archive = ZipFile.OpenRead(zip))
                {
                    // The Word document is turned into Contract.pdf, while the text file is stored
                    // as it is.
                    Assert.Equal(new[] { "Contract.pdf", "Welcome.txt" }, archive.Entries.Select(e => e.FullName).ToArray());
                    using (var pdf = new StreamReader(archive.GetEntry("Contract.pdf").Open()))
                    {
                        Assert.StartsWith("%PDF", pdf.ReadLine());
                    }
                }
            }
            finally
            {
                VelveMexType.GetTypeFromProgID = progId;
            }
        }

        [Fact]
        public void SendCopyAndLinkOpensADraftWithTheCopyAttachedAndTheLinkInTheText()
        {
            Assert.Equal(0, Run(new WSendCopyAndLinkCmd(), _s.Select("!1.1")));

            string draft = Draft();
            // X-Unsent: 1 marks the message as a draft to be opened for editing; the draft must
            // carry the sender, the subject, the attached copy and the link parameters.
            Assert.Contains("X-Unsent: 1", draft);
            Assert.Contains("From: alice@example.test", draft);
            Assert.Contains("Subject: Welcome", draft);
            Assert.Contains("name=Welcome.txt", draft);
            Assert.Contains($"lib={_s.Library}&num=1&ver=1", draft);
        }

        [Fact]
        public void DraftsZipsAndAttachmentsAreWrittenWhereTheSharedTempFolderIsNotTheUsers()
        {
            // Where another user's folders would be in the shared temp folder, this user can write nothing.
            string[] shared = new[] { "Drafts", "Pdf", "Attachments" }.Select(f => Path.Combine(Path.GetTempPath(), "weldaVo", "Work", f)).ToArray();
            Directory.CreateDirectory(Path.GetDirectoryName(shared[0]));
            Array.ForEach(shared, f => File.WriteAllText(f, ""));
            try
            {
                Assert.Equal(0, Run(new WSendLinkCmd(), _s.Select("!1.1")));
                Assert.Contains($"lib={_s.Library}&num=1&ver=1", Draft());

                var context = _s.Select("!1.1");
                Assert.Equal(0, Run(new WConvertToPDFAndZIPCmd(), context));
                _made.Add(Extended<string>(context));
                context = _s.Select("!1.1");
                Assert.Equal(0, Run(new WDragAndDropEmailAttachmentCmd(), context));
                // The drag-and-drop copies go in their own folder, which is removed here.
                LinkStandIn.DeleteTree(Path.GetDirectoryName(Extended<string[]>(context)[0]));
            }
            finally
            {
                // Deleted in finally so that a failed assert does not leave those paths blocked
                // for later tests.
                Array.ForEach(shared, File.Delete);
            }
        }

        [Fact]
        public void RepliesAndForwardsOfAFiledEmail()
        {
            Assert.Equal(0, Run(new WReplyAllCmd(), _s.Select("!4.1")));
            string reply = Draft();
            // Reply all sends to the original sender and the other recipients but leaves out the
            // user's own address, and keeps the Cc.
            Assert.Contains("To: bob@example.test, carol@example.test", reply);
            Assert.Contains("Cc: dave@example.test", reply);
            Assert.DoesNotContain("alice@example.test,", reply);
            Assert.Contains("Subject: RE: Budget meeting", reply);

            Assert.Equal(0, Run(new WForwardCmd(), _s.Select("!4.1")));
            string forward = Draft();
            Assert.Contains("Subject: FW: Budget meeting", forward);
            // The forward attaches the filed message as a .msg file named by its subject; the
            // header is compared ignoring case.
            Assert.Contains("content-disposition: attachment; filename=\"Budget meeting.msg\"", forward, StringComparison.OrdinalIgnoreCase);

            // A plain text document is not a filed e-mail, so the reply fails.
            Assert.Equal(-1, Run(new WReplyCmd(), _s.Select("!1.1")));
        }

        [Fact]
        public void DragAndDropPutsCopiesOnTheClipboardAsFiles()
        {
            var context = _s.Select("!1.1", "!5.1");
            Assert.Equal(0, Run(new WDragAndDropEmailAttachmentCmd(), context));

            string[] paths = Extended<string[]>(context);
            Assert.Equal(new[] { "Welcome.txt", "Notes.txt" }, paths.Select(Path.GetFileName).ToArray());
            StringCollection onClipboard = null;
            // The clipboard can only be read from an STA thread, so a separate thread is made and
            // joined.
            var reader = new Thread(() => onClipboard = Clipboard.GetFileDropList());
            reader.SetApartmentState(ApartmentState.STA);
            reader.Start();
            reader.Join();
            Assert.Equal(paths, onClipboard.Cast<string>().ToArray());
            LinkStandIn.DeleteTree(Path.GetDirectoryName(paths[0]));
        }

        [Fact]
        public void FolderOpenStartsTheFoldersWebPageAndAMissingFolderFails()
        {
            Assert.Equal(0, Run(new WFolderOpenCmd(), _s.Select("!2")));
            // The folder id's "!" appears as %21 in the web page link.
            Assert.Equal($"{_s.Url}work/web/folders/{_s.Library}%212", Assert.Single(_s.TakeStarted()));

            Assert.Equal(-1, Run(new WFolderOpenCmd(), _s.Select("!77")));
            Assert.Empty(_s.TakeStarted());
        }

        [Fact]
        public void ResolveFindsTheOneDocumentWithTheProfileValues()
        {
            // Builds a context that asks for a profile search in this library by the value of
            // Custom1.
            IWContextItems Search(string custom1)
            {
                var context = new WContextItems();
                context.Add("weldaVo.Selected.ServerName", _s.ServerName);
                context.Add("weldaVo.ResolveDocumentLinkMethod", "profile.search");
                context.Add("weldaVo.DocumentProfileSearchDatabase", _s.Library);
                context.Add("weldaVo.DocumentProfileSearch", new Dictionary<WSProfileAttributeID, string> { { WSProfileAttributeID.imProfileCustom1, custom1 } });
                return context;
            }

            var found = Search("C001");
            // C001 has to match exactly one document, which is then put in the context as the
            // selected object; C999 matches none and fails.
            Assert.Equal(0, Run(new WResolveDocumentLinkCmd(), found));
            Assert.Equal(_s.Library + "!1.1", ((IWObject)found.ObjectByName("weldaVo.SelectedWObject")).ID);
            Assert.Equal(-1, Run(new WResolveDocumentLinkCmd(), Search("C999")));
        }

        [Fact]
        public void SessionCommandsSignOutSignInAndListTheServers()
        {
            // Logout runs with no context at all, and Connect with an empty one.
            Assert.Equal(0, Run(new WLogoutCmd(), null));
            Assert.False(_s.Server.Connected);

            Assert.Equal(0, Run(new WConnectCmd(), new WContextItems()));
            Assert.True(_s.Server.Connected);

            var context = new WContextItems();
            Assert.Equal(0, Run(new WGetAvailableServers(), context));
            // Server names are matched ignoring case; the entry must carry the server's URL and
            // show it is connected.
            var listed = Extended<List<Dictionary<string, object>>>(context).Single(s => string.Equals((string)s["name"], _s.ServerName, StringComparison.OrdinalIgnoreCase));
            Assert.Equal(_s.Url, listed["url"]);
            Assert.Equal(true, listed["connected"]);
        }

        [Fact]
        public void AddinReenableRestoresLoadBehaviorOfTheAddinsKey()
        {
            // A key under a tree of the tests' own, so Office's real add-in keys are never
            // touched.
            string keyPath = @"Software\weldaVoTests\Office\Word\Addins\" + _s.Library;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue("LoadBehavior", 2, RegistryValueKind.DWord);
            }
            try
            {
                Assert.Equal(0, Run(new WAddinReenableCmd(), WithParam(keyPath)));
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    Assert.Equal(3, key.GetValue("LoadBehavior"));
                }
                // A key that does not exist makes the command fail.
                Assert.Equal(-1, Run(new WAddinReenableCmd(), WithParam(keyPath + "-missing")));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\weldaVoTests", false);
            }
        }

        [Fact]
        public void UpdaterMessagesGoToTheUpdateServiceWhenItRuns()
        {
            var received = new List<WIPCMessageBase>();
            var service = new WIPCServer("weldaVo Work autoupdate service pipe");
            // Stands in for the update service's pipe and collects what the command sends to it.
            service.ReceivedMessage += received.Add;
            service.Start();
            try
            {
                // The param splits into a message and named parameters:
                // "message:check_update,update_channel:Beta" gives Message check_update and
                // update_channel Beta.
                Assert.Equal(0, Run(new WUpdaterRxCmd(), WithParam("message:check_update,update_channel:Beta")));
            }
            finally
            {
                service.Stop();
            }
            var request = Assert.IsType<WIPCUpdaterRequest>(Assert.Single(received));
            Assert.Equal("check_update", request.Message);
            Assert.Equal("Beta", request.Parameters["update_channel"]);

            // Both calls run after the pipe is stopped and fail; the second also has no message
            // part.
            Assert.Equal(-1, Run(new WUpdaterRxCmd(), WithParam("message:check_update")));
            Assert.Equal(-1, Run(new WUpdaterRxCmd(), WithParam("update_channel:Beta")));
        }

        /// <summary>
        /// The command reads its param from a "param" item inside the custom-properties context
        /// item, so that nesting is rebuilt here.
        /// </summary>
        private static IWContextItems WithParam(string param)
        {
            var custom = new WContextItems();
            custom.Add("param", param);
            var context = new WContextItems();
            context.Add("weldaVo.Command.CustomProperties", custom);
            return context;
        }
    }
}
