/*
 * Drives BackgroundFilingThread against messages seeded in the fixture's mailbox and checks both
 * sides of each filing: the documents the server then lists in the folder, and the filing
 * properties written back onto the message. FileWcs is the shared single-message path. The batch
 * test instead queues items through iwovEFSWrapper, hands the returned request IDs to the thread
 * and listens on a local window for its notifications. All tests share one FilingStandIn through
 * the class fixture, so each seeds its own subject and finds messages and documents by that
 * subject rather than by count.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using dalveMex;
using Interop.MIVONOR;
using weldaVo.IWInterfaces;
using Xunit;

namespace seldeRel.Tests
{
    /// <summary>Filing e-mails of the seeded mailbox into folders of the stand-in server through 014's BackgroundFilingThread.</summary>
    public class FilingTests : IClassFixture<FilingStandIn>
    {
        /// <summary>
        /// Shared by every test of the class through IClassFixture, so folder DB1!2 keeps documents
        /// filed by earlier tests; assertions filter by description for that reason.
        /// </summary>
        private readonly FilingStandIn _stand;

        public FilingTests(FilingStandIn stand)
        {
            _stand = stand;
        }

        /// <summary>The filing service's path: one message, one folder (DoWork_WCS).</summary>
        private BackgroundFilingThread FileWcs(MAPIExSession session, MAPIExMessage message, string folderId)
        {
            BackgroundFilingThread thread = BackgroundFilingThread.CreateInstance();
            // The flag, store ID, location and request are all set before DoWork_WCS runs, and the
            // caller reads the outcome afterwards from WCSFilingRequest.FilingResult.
            thread.m_bWCS = true;
            thread.m_storeid = session.DefaultStore.EntryId;
            // If Folder gives null, an unsaved WFolder with the requested ID is used instead, so
            // the request still goes out and the server's refusal can be checked.
            IWFolder folder = _stand.Folder(folderId) ?? new weldaVo.iwObjects.WFolder { ID = folderId, Database = "DB1", FullPath = "missing" };
            thread.AddLocation(folder, folder.DisplayPath);
            thread.WCSFilingRequest = new WCSFilingRequest(message);
            // The returned thread is how callers reach the request and its FilingResult once this
            // call returns.
            thread.DoWork_WCS();
            return thread;
        }

        [Fact]
        public void FilesOneMessageAsAnEmailDocumentAndMarksItFiled()
        {
            // The returned Message-ID, angle brackets included, is what the filed document must
            // carry in WS_Attr_Msg_ID.
            string messageId = _stand.SeedMessage("Contract draft");
            MAPIExSession session = _stand.Logon();
            MAPIExMessage message = _stand.Message(session, "Contract draft");

            BackgroundFilingThread thread = FileWcs(session, message, "DB1!2");

            WCSFilingResult result = thread.WCSFilingRequest.FilingResult;
            Assert.True(result.IsFiled);
            // Assert.Single with a predicate also fails if an earlier test filed a document with
            // the same description into this folder.
            IWDocument email = Assert.Single(_stand.EmailsIn("DB1!2"), d => d.Description == "Contract draft");
            Assert.Equal(email.ID, result.FiledInfo.DocumentId);
            Assert.Equal(messageId, email.GetAttributeValueByID(WSProfileAttributeID.WS_Attr_Msg_ID));
            // imProfileCustom13 must hold the display name from the seeded From header, without
            // the address.
            Assert.Equal("Bob Sender", email.GetAttributeValueByID(WSProfileAttributeID.imProfileCustom13));

            // Reopened by entry ID so the assertions read what was written to the store.
            MAPIExMessage stored = session.DefaultStore.OpenMessage(message.EntryId);
            // A filed message changes its class to Filed and records the document ID, this folder
            // among its locations and the Filed status.
            Assert.Equal(MessageClasses.Filed, stored.MessageClass);
            Assert.Equal(email.ID, stored.FilingDocumentID);
            Assert.Contains("DB1!2", stored.FilingLocations);
            Assert.Equal(FilingStatus.Filed(), stored.FilingStatus);
        }

        [Fact]
        public void FilesABatchQueuedInTheSuggestionStore()
        {
            _stand.SeedMessage("Batch one");
            _stand.SeedMessage("Batch two");
            MAPIExSession session = _stand.Logon();
            MAPIExStore store = session.DefaultStore;
            MAPIExFolder inbox = store.GetDefaultFolder(MAPIExDefaultFolders.Inbox);
            // Both lookups use Single on the subject, so these subjects must differ from every
            // other message in the shared mailbox.
            var messages = new[] { _stand.Message(session, "Batch one"), _stand.Message(session, "Batch two") };
            // The same ArrayList goes to the queue by ref and later to the thread as m_entryids,
            // so both see the same items.
            var items = new ArrayList(messages.Select(m => new ItemFilingInfo { EntryId = m.EntryId, StoreId = store.EntryId, FolderId = inbox.EntryId, SearchKey = m.SearchKey, Description = m.Subject }).ToList());
            IWFolder folder = _stand.Folder("DB1!2");
            var queue = new iwovEFSWrapper();
            queue.Initialize("alice@example.test", session);
            var request = new Hashtable { ["FolderEntryID"] = inbox.EntryId, ["StoreEntryID"] = store.EntryId, ["FilingOptions"] = "0", ["ServerName"] = FilingStandIn.ServerName };
            List<int> requestIds = queue.AddFilingRequest(request, ref items, new List<LocationInfo> { new LocationInfo(folder, new RESTObjectCache()) }, null);
            // Two tasks must be pending for the returned IDs before filing; the last assertion
            // expects none once the thread has run.
            Assert.Equal(2, queue.GetAllFilingTasks(requestIds).Count);

            BackgroundFilingThread thread = BackgroundFilingThread.CreateInstance();
            thread.m_storeid = store.EntryId;
            thread.m_entryids = items;
            thread.m_listRequestIDs = requestIds;
            thread.CurrentUser = "alice@example.test";
            thread.AddLocation(folder, folder.DisplayPath);
            // Counted down once per WM_RESET_ENTRYID message, so two are expected, one for each
            // filed message.
            var resets = new CountdownEvent(2);
            System.IntPtr window = NativeMethods.RegisterLocalWindow(WcsNotify.WindowClass, WcsNotify.WindowTitle, (msg, w, l) =>
            {
                if (msg == WcsNotify.WM_RESET_ENTRYID)
                {
                    resets.Signal();
                }
            });
            // The event is set before DoWork; afterwards s_waitStopEvent must already be
            // signalled, checked with a zero timeout so the test does not wait.
            thread.s_waitFilingBackground.Set();
            thread.DoWork();
            NativeMethods.UnregisterLocalWindow(window);

            Assert.True(thread.s_waitStopEvent.WaitOne(0));
            Assert.True(resets.Wait(5000), "the filing service was not told of the filed messages");
            // Filtered by the "Batch " prefix because the folder also holds documents filed by
            // other tests.
            IWDocument[] filed = _stand.EmailsIn("DB1!2").Where(d => d.Description.StartsWith("Batch ")).ToArray();
            // Sorted by name so the comparison does not depend on the order in which the thread
            // filed them.
            Assert.Equal(new[] { "Batch one", "Batch two" }, filed.Select(d => d.Description).OrderBy(n => n));
            foreach (MAPIExMessage message in messages)
            {
                MAPIExMessage stored = store.OpenMessage(message.EntryId);
                Assert.Equal(MessageClasses.Filed, stored.MessageClass);
                Assert.Contains(stored.FilingDocumentID, filed.Select(d => d.ID));
            }
            Assert.Equal(0, queue.GetAllFilingTasks(requestIds).Count);
        }

        [Fact]
        public void FilingTheSameMessageTwiceKeepsOneDocument()
        {
            _stand.SeedMessage("Filed twice");
            MAPIExSession session = _stand.Logon();
            MAPIExMessage message = _stand.Message(session, "Filed twice");

            // The second call gets a message reopened from the store, so it carries the filing
            // properties the first call saved.
            string first = FileWcs(session, message, "DB1!2").WCSFilingRequest.FilingResult.FiledInfo.DocumentId;
            WCSFilingResult again = FileWcs(session, session.DefaultStore.OpenMessage(message.EntryId), "DB1!2").WCSFilingRequest.FilingResult;

            // Refiling must report success with the first document ID and leave exactly one
            // document of this subject in the folder.
            Assert.True(again.IsFiled);
            Assert.Equal(first, again.FiledInfo.DocumentId);
            Assert.Single(_stand.EmailsIn("DB1!2"), d => d.Description == "Filed twice");
        }

        [Fact]
        public void AMessageTheServerRefusesIsNotMarkedFiled()
        {
            _stand.SeedMessage("No such folder");
            MAPIExSession session = _stand.Logon();
            MAPIExMessage message = _stand.Message(session, "No such folder");

            // The server is expected to refuse DB1!999, with 404 left in LastReturnCode.
            WCSFilingResult result = FileWcs(session, message, "DB1!999").WCSFilingRequest.FilingResult;

            Assert.False(result.IsFiled);
            Assert.Equal(404, result.LastReturnCode);
            MAPIExMessage stored = session.DefaultStore.OpenMessage(message.EntryId);
            // A refused filing must leave the message as it was: still IPMNote, with an empty
            // FilingDocumentID.
            Assert.Equal(MessageClasses.IPMNote, stored.MessageClass);
            Assert.Equal("", stored.FilingDocumentID);
        }
    }
}
