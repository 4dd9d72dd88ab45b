/*
 * Checks the markings a message gets around filing and how a message is found again. One test
 * marks a message queued and reverts it, another marks one errored and rolls it back, and the last
 * two find a message whose entry ID matches nothing, either through a saved search-key map or by
 * asking the filing service over a local window. Each test seeds its own subject in the shared
 * fixture mailbox and reopens messages from the store before asserting, so the checks read stored
 * properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using dalveMex;
using Interop.MIVONOR;
using Xunit;

namespace seldeRel.Tests
{
    /// <summary>Marking messages queued, errored and back (014's handlers), the queued search folder and the search-key index.</summary>
    public class MarkingTests : IClassFixture<FilingStandIn>
    {
        private readonly FilingStandIn _stand;
        /// <summary>
        /// Built once per test instance with folder DB1!2; the marking handlers record this folder
        /// in the message's FilingLocations.
        /// </summary>
        private readonly List<LocationInfo> _locations;

        public MarkingTests(FilingStandIn stand)
        {
            _stand = stand;
            _locations = new List<LocationInfo> { new LocationInfo(stand.Folder("DB1!2"), new RESTObjectCache()) };
        }

        /// <summary>
        /// Takes every ID from the message itself; the folder ID is the message's parent folder,
        /// here the Inbox.
        /// </summary>
        private static ItemFilingInfo Item(MAPIExMessage message) =>
            new ItemFilingInfo { EntryId = message.EntryId, StoreId = message.Store.EntryId, FolderId = message.Parent.EntryId, SearchKey = message.SearchKey, Description = message.Subject };

        [Fact]
        public void MarksMessagesQueuedFindsThemInTheQueuedSearchFolderAndRevertsThem()
        {
            _stand.SeedMessage("Queue me");
            MAPIExSession session = _stand.Logon();
            MAPIExMessage message = _stand.Message(session, "Queue me");
            var handler = new MarkAsQueuedHandler();

            // The handler keeps the items it marked in MarkedItemsList, which the revert below
            // takes.
            Assert.True(handler.MarkMessagesAsQueued(IntPtr.Zero, session, new ArrayList { Item(message) }, _locations));

            MAPIExMessage queued = session.DefaultStore.OpenMessage(message.EntryId);
            Assert.Equal(MessageClasses.Queued, queued.MessageClass);
            // A queued message has status code 1; the errored one in the next test gets -1.
            Assert.Equal(1, queued.FilingStatusCode);
            Assert.Contains("DB1!2", queued.FilingLocations);
            IMAPIExFolder searchFolder = SearchFolderHandler.GetQueuedSearchFolder(session.DefaultStore);
            // The search folder gives an object[] of messages, cast so their entry IDs can be
            // compared.
            Assert.Contains(message.EntryId, ((object[])searchFolder.GetItemsFromInboxFilerSearchFolder(50)).Cast<MAPIExMessage>().Select(m => m.EntryId));

            RollbackHandler.RevertMessageIcons(session, handler.MarkedItemsList);

            MAPIExMessage reverted = session.DefaultStore.OpenMessage(message.EntryId);
            Assert.Equal(MessageClasses.IPMNote, reverted.MessageClass);
            Assert.Equal(FilingStatus.NotFiled(), reverted.FilingStatus);
            // After the revert the message must no longer appear in the queued search folder.
            Assert.DoesNotContain(message.EntryId, ((object[])searchFolder.GetItemsFromInboxFilerSearchFolder(50)).Cast<MAPIExMessage>().Select(m => m.EntryId));
        }

        [Fact]
        public void MarksAMessageAsErrorAndRollsItBack()
        {
            _stand.SeedMessage("Goes wrong");
            MAPIExSession session = _stand.Logon();
            MAPIExMessage message = _stand.Message(session, "Goes wrong");
            // A non-default icon index is saved first, so the rollback can be seen restoring this
            // exact value.
            message.IconIndex = 261;
            message.SaveChanges();

            // The given text becomes the message's FilingStatus, the class becomes Error, and both
            // the status code and the icon index become -1.
            Assert.True(MarkAsErrorHandler.MarkMessageAsError(message, _locations, "upload refused"));

            MAPIExMessage errored = session.DefaultStore.OpenMessage(message.EntryId);
            Assert.Equal(MessageClasses.Error, errored.MessageClass);
            Assert.Equal("upload refused", errored.FilingStatus);
            Assert.Equal(-1, errored.FilingStatusCode);
            Assert.Equal(-1, errored.IconIndex);

            // Rollback must restore the class, the NotFiled status and the icon index saved before
            // marking (261).
            RollbackHandler.RevertMessageIcon(errored);

            MAPIExMessage reverted = session.DefaultStore.OpenMessage(message.EntryId);
            Assert.Equal(MessageClasses.IPMNote, reverted.MessageClass);
            Assert.Equal(FilingStatus.NotFiled(), reverted.FilingStatus);
            Assert.Equal(261, reverted.IconIndex);
        }

        [Fact]
        public void FindsAMessageByItsSearchKeyThroughTheSavedMap()
        {
            _stand.SeedMessage("Moved away");
            MAPIExSession session = _stand.Logon();
            MAPIExMessage message = _stand.Message(session, "Moved away");
            // The map holds store ID, entry ID and search key; it is written to disk and the
            // lookup below uses the copy reloaded by ReadFromDisk.
            SearchKeyMap map = SearchKeyMap.CreateInstance();
            map.Add(message.Store.EntryId, message.EntryId, message.SearchKey);
            map.WriteToDisk();

            // The entry ID matches no message while the search key does, so TryGetMessage can only
            // succeed through the map.
            var stale = new ItemFilingInfo { EntryId = "00000000DEADBEEF", SearchKey = message.SearchKey };
            Assert.True(MessageRetriever.TryGetMessage(session.DefaultStore, stale, SearchKeyMap.ReadFromDisk(), false, out MAPIExMessage found));

            Assert.Equal(message.EntryId, found.EntryId);
            // An unknown search key gives null rather than an exception.
            Assert.Null(SearchKeyMap.ReadFromDisk().GetEntryIdFromSearchKey(message.Store.EntryId, "NO-SUCH-KEY"));
        }

        [Fact]
        public void AMessageThatIsGoneAsksTheFilingServiceToRebuildTheIndex()
        {
            MAPIExSession session = _stand.Logon();
            // Set when the registered window receives WM_REQUEST_SEARCHKEY_INDEX.
            var asked = new ManualResetEventSlim();
            IntPtr window = NativeMethods.RegisterLocalWindow(WcsNotify.WindowClass, WcsNotify.WindowTitle, (msg, w, l) =>
            {
                if (msg == WcsNotify.WM_REQUEST_SEARCHKEY_INDEX)
                {
                    asked.Set();
                }
            });
            // The finally block unregisters the window even when an assertion fails.
            try
            {
                var gone = new ItemFilingInfo { EntryId = "00000000DEADBEEF", SearchKey = "NO-SUCH-KEY" };

                // With neither the entry ID nor the search key known, the lookup must fail, leave
                // found null, and send the index request within five seconds.
                Assert.False(MessageRetriever.TryGetMessage(session.DefaultStore, gone, SearchKeyMap.CreateInstance(), false, out MAPIExMessage found));

                Assert.Null(found);
                Assert.True(asked.Wait(5000));
            }
            finally
            {
                NativeMethods.UnregisterLocalWindow(window);
            }
        }
    }
}
