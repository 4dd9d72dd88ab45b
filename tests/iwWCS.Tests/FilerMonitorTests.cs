using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using dalveMex;
using Newtonsoft.Json.Linq;
using iManEMMCommonObjects;
using Interop.MIVONOR;
using seldeRel;
using weldaVo.TestSupport;
using Xunit;

namespace iwWCS.Tests
{
    /// <summary>
    /// The filing service's jobs, each run by a FilerMonitor as Main runs it, on the seeded mailbox
    /// and the stand-in server, with short intervals from imEMM.config. Work whose timer ticks in
    /// minutes or hours is queued as its timer queues it.
    /// </summary>
    public class FilerMonitorTests : IClassFixture<WcsStandIn>
    {
        /// <summary>
        /// One fixture is created by xUnit and shared by every fact in the class.
        /// </summary>
        private readonly WcsStandIn _stand;

        public FilerMonitorTests(WcsStandIn stand)
        {
            _stand = stand;
        }

        /// <summary>
        /// True when every given subject reports Filed. With no subjects it is true, as
        /// Array.TrueForAll is.
        /// </summary>
        private bool Filed(params string[] subjects) => Array.TrueForAll(subjects, s => _stand.FilingStatus(s) == "Filed");

        [Fact]
        public void MappedFolderMessagesAreFiledToTheServerAndMarked()
        {
            _stand.ClearMailboxLock();
            _stand.MapFolder(_stand.MailFolder("Matters", "Plan one", "Plan two"));

            // No action is passed, so the monitor's start-up work alone must file both messages.
            Assert.True(_stand.Run(null, () => Filed("Plan one", "Plan two")));

            foreach (string subject in new[] { "Plan one", "Plan two" })
            {
                // Each filed message gets the filed message class and a document ID. The server
                // document behind that ID is an email named after the subject.
                Assert.Equal("IPM.Note.WorkSite.Ems.Filed", (string)_stand.Message(subject)["MessageClass"]);
                var document = _stand.Document(_stand.DocumentId(subject));
                Assert.Equal("email", (string)document["wstype"]);
                Assert.Equal(subject, (string)document["name"]);
            }
        }

        [Fact]
        public void ADirtyFolderNoticeFilesThatFolderBeforeTheNextFullRun()
        {
            _stand.ClearMailboxLock();
            // Forgetting the last MappedFolders run makes the start-up full run happen. The folder
            // is created and mapped only after that run, so only the dirty-folder notice can file
            // it in time.
            _stand.ForgetLastRun("MappedFolders");

            Assert.True(_stand.Run(monitor =>
            {
                // After the full run at start the mailbox counts as processed recently.
                _stand.WaitForRun("MappedFolders");
                string folder = _stand.MailFolder("Dirty", "Dirty one");
                _stand.MapFolder(folder);
                _stand.PostDirtyFolder(folder, "Dirty");
            }, () => Filed("Dirty one")));
        }

        [Fact]
        public void AFullRunSkippedAsRecentIsRetriedByTheReprocessAgent()
        {
            _stand.ClearMailboxLock();
            _stand.ForgetLastRun("MappedFolders");
            // Records that a second full run, queued right after the first, left the message
            // unfiled and marked the store for reprocessing.
            bool skipped = false;

            Assert.True(_stand.Run(monitor =>
            {
                _stand.WaitForRun("MappedFolders");
                _stand.MapFolder(_stand.MailFolder("Retried", "Retried one"));
                Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.MAPPED_FOLDER);
                // The store must become marked for reprocessing within the wait while the message
                // still has no status, which shows the run was skipped rather than done.
                skipped = Wait.Until(() => MappedFolder.Instance.IsAnyStoreNeedsToReProcess(false), 20000) && _stand.FilingStatus("Retried one") == null;
                _stand.ClearMailboxLock();
                // With the lock cleared, the reprocess job is left to file the message.
                Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.REPROCESS_MAPPEDFOLDER);
            }, () => Filed("Retried one")));
            Assert.True(skipped, "the second full run was not skipped");
        }

        [Fact]
        public void AStoreQueuedForReprocessingOutlivesADirtyFolderRun()
        {
            _stand.ClearMailboxLock();
            _stand.ForgetLastRun("MappedFolders");

            Assert.True(_stand.Run(monitor =>
            {
                _stand.WaitForRun("MappedFolders");
                _stand.MapFolder(_stand.MailFolder("Requeued", "Requeued one"));
                Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.MAPPED_FOLDER);
                Wait.Until(() => MappedFolder.Instance.IsAnyStoreNeedsToReProcess(false), 20000);
                _stand.ClearMailboxLock();
                // A dirty-folder job runs between the skip and the reprocess job. The fact expects
                // the store's reprocess mark to survive it, so the later reprocess job still files
                // the message.
                Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.DIRTY_FOLDER);
                Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.REPROCESS_MAPPEDFOLDER);
            }, () => Filed("Requeued one")));
        }

        [Fact]
        public void TheInboxFilerFilesAMessageSentToAFolderAddress()
        {
            // Copied to folder 2 of DB1 at the server's email domain.
            _stand.Deliver("Budget", "Alice Example <alice@example.test>, {F2}.DB1@files.example.test");

            // No action is passed, so the monitor's own scheduling must reach the inbox filer,
            // which files to the folder named in the recipients.
            Assert.True(_stand.Run(null, () => Filed("Budget")));

            JObject document = _stand.Document(_stand.DocumentId("Budget"));
            Assert.Equal("email", (string)document["wstype"]);
            Assert.Equal("Budget", (string)document["name"]);
        }

        [Fact]
        public void MailboxSyncMarksTheCopyOfAMessageFiledByAnother()
        {
            // The message sits in the Inbox without a filing mark. Sync is expected to give it the
            // ID of the fixture's already filed document.
            _stand.MailFolder("Inbox", "Synced reply");

            Assert.True(_stand.Run(monitor => Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.MAILBOX_SYNC), () => Filed("Synced reply")));

            Assert.Equal(WcsStandIn.SyncedDocument, _stand.DocumentId("Synced reply"));
        }

        [Fact]
        public void MailboxSyncMarksAMessageFoundBySubjectAndSender()
        {
            _stand.Deliver("Synced by subject", "Alice Example <alice@example.test>", WcsStandIn.SubjectSyncedSent);
            // Forgetting earlier sync state makes this run consider the message again. It is
            // matched by subject and sender to the fixture's sent item.
            _stand.ForgetMailboxSync();

            Assert.True(_stand.Run(monitor => Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.MAILBOX_SYNC), () => Filed("Synced by subject")));

            Assert.Equal(WcsStandIn.SubjectSyncedDocument, _stand.DocumentId("Synced by subject"));
        }

        [Fact]
        public void MailboxSyncKeepsACandidateWhosePathLookupFailedForTheNextRun()
        {
            _stand.MailFolder("Inbox", "Path later");
            _stand.ForgetMailboxSync();
            // While path lookups fail with 503, the first sync run lasts until the fixture reports
            // the mailbox synced. Its result is ignored because the candidate must not be filed
            // yet.
            _stand.Proxy.RefusePaths = true;
            try
            {
                _stand.Run(monitor => Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.MAILBOX_SYNC), () => _stand.MailboxSynced());
            }
            finally
            {
                _stand.Proxy.RefusePaths = false;
            }

            // With paths answered again, a second run must still hold the candidate kept from the
            // failed lookup and file it.
            Assert.True(_stand.Run(monitor => Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.MAILBOX_SYNC), () => Filed("Path later")));
        }

        /// <summary>
        /// The mail client's add-in queuing the message for filing to DB1!2: a request and its tasks
        /// in the suggestion database, and the message marked queued; when filed, its tasks are done
        /// but the add-in stopped before marking the message. Given a document, the message names it
        /// as its filed document instead and no request of it is left.
        /// </summary>
        private void Queue(string folder, string subject, bool filed, string document = null)
        {
            FilingDatabase.AsAddin(queue =>
            {
                // The session and message are opened, and the queue initialized, while the
                // suggestion database is the wrapper's database.
                MAPIExSession session = _stand.Logon();
                MAPIExMessage message = _stand.OpenMessage(session, subject);
                queue.Initialize("alice@example.test", session);
                FilerMonitor.IsAnyServerConnected();
                var locations = new List<LocationInfo> { new LocationInfo(_stand.Server.RestAgency.FolderAgent.GetFolder("DB1", "DB1!2"), new RESTObjectCache()) };
                var items = new ArrayList { new ItemFilingInfo { EntryId = message.EntryId, StoreId = _stand.StoreId, FolderId = folder, SearchKey = message.SearchKey, Description = subject } };
                var request = new Hashtable { ["FolderEntryID"] = folder, ["StoreEntryID"] = _stand.StoreId, ["FilingOptions"] = "0", ["ServerName"] = WcsStandIn.ServerName };
                // When a document is given, no request is added, so the task loop below gets an
                // empty ID list.
                List<int> requestIds = document == null ? queue.AddFilingRequest(request, ref items, locations, null) : new List<int>();
                // The message must be marked queued whether or not a request exists.
                Assert.True(new MarkAsQueuedHandler().MarkMessageAsQueued(message, locations));
                if (document != null)
                {
                    message.FilingDocumentID = document;
                    message.FilingFolder = "Documents";
                    message.SaveChanges();
                }
                // Only when filed is true are the request's tasks given document DB1!1.1 and
                // status 1. Otherwise the loop runs over an empty list.
                foreach (IFilingTask task in filed ? queue.GetAllFilingTasks(requestIds).GetTasks() : new List<IFilingTask>())
                {
                    task.FilingDocumentID = "DB1!1.1";
                    queue.UpdateEMFilingTaskStatus(task, 1);
                }
            });
        }

        [Fact]
        public void ReconciliationMarksAQueuedMessageWhoseTasksAreDone()
        {
            // The tasks are done but the message is only queued. Reconciliation must complete the
            // mark with the tasks' document ID.
            Queue(_stand.MailFolder("Queued", "Queued one"), "Queued one", true);

            Assert.True(_stand.Run(monitor => Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.RECONCILIATION), () => Filed("Queued one")));

            Assert.Equal("DB1!1.1", _stand.DocumentId("Queued one"));
        }

        [Fact]
        public void ReconciliationAsksTheServerWhetherAQueuedMessagesDocumentExists()
        {
            // Both messages name a filed document and have no request. The server knows DB1!1.1
            // but not DB1!99.1, so one message becomes Filed and the other gets the error message
            // class.
            string folder = _stand.MailFolder("Unconfirmed", "Confirmed one", "Unconfirmed one");
            Queue(folder, "Confirmed one", false, "DB1!1.1");
            Queue(folder, "Unconfirmed one", false, "DB1!99.1");

            Assert.True(_stand.Run(monitor => Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.RECONCILIATION),
                () => (string)_stand.Message("Unconfirmed one")["MessageClass"] == "IPM.Note.WorkSite.Ems.Error" && Filed("Confirmed one")));
        }

        [Fact]
        public void ASearchKeyRequestIndexesTheQueuedMessages()
        {
            Queue(_stand.MailFolder("Indexed", "Indexed one"), "Indexed one", false);
            JObject message = _stand.Message("Indexed one");
            // Forgetting the index builder's last run lets the request start a build now.
            _stand.ForgetLastRun("SearchKeyIndexBuilder");

            // The map file must appear and hold the message's search key, and the check below also
            // requires its entry ID.
            Assert.True(_stand.Run(monitor => WcsNotify.RequestSearchKeyIndex(),
                () => File.Exists(_stand.SearchKeyMap) && File.ReadAllText(_stand.SearchKeyMap).Contains((string)message["SearchKey"])));

            Assert.Contains((string)message["EntryId"], File.ReadAllText(_stand.SearchKeyMap));
        }

        [Fact]
        public void AnOverloadedServerArmsTheBackOffAndLeavesTheMessageUnmarked()
        {
            _stand.ClearMailboxLock();
            _stand.MapFolder(_stand.MailFolder("Throttled", "Throttled one"));
            // While this flag is set, the proxy answers uploads to the documents endpoint with
            // 429.
            _stand.Proxy.RefuseUploads = true;
            FilerMonitor running = null;
            try
            {
                // The action keeps the monitor so the condition can watch its rate-limit timer,
                // with 60 as Run's limit.
                Assert.True(_stand.Run(monitor => running = monitor, () => running.m_oXRateLimitTimer.IsStarted, 60));
            }
            finally
            {
                _stand.Proxy.RefuseUploads = false;
            }

            // Once the back-off has started, the scheduler's last code is 429, the proxy has
            // counted more than one refused upload, and the message has no filing status.
            Assert.Equal(429, Scheduler.Instance.LastReturnCode);
            Assert.True(_stand.Proxy.RefusedUploads > 1, "the upload was not retried");
            Assert.Null(_stand.FilingStatus("Throttled one"));
        }

        [Fact]
        public void NothingIsFiledWhileTheMailboxIsUnavailableAndAllOnceItIsBack()
        {
            _stand.ClearMailboxLock();
            _stand.MapFolder(_stand.MailFolder("Away", "Away one"));
            // The old value is saved and restored in finally, so later facts open the real
            // mailbox.
            string mailbox = Environment.GetEnvironmentVariable("WELDAVO_MAILBOX");
            bool available = true;
            // A path below a file: the mailbox cannot be opened.
            Environment.SetEnvironmentVariable("WELDAVO_MAILBOX", Path.Combine(_stand.Mailbox, "..", "seed.json", "mailbox"));
            try
            {
                // The condition never holds, so Run lasts its whole limit while the action waits
                // up to 5000 for IsOutlookAvailable to turn false. available keeps the last value
                // read.
                _stand.Run(monitor => Wait.Until(() => !(available = FilerMonitor.IsOutlookAvailable), 5000), () => false, 5);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELDAVO_MAILBOX", mailbox);
            }
            Assert.False(available);
            Assert.Null(_stand.FilingStatus("Away one"));

            // With the mailbox path restored, a plain run files the message left behind.
            Assert.True(_stand.Run(null, () => Filed("Away one")));
        }

        [Fact]
        public void ADatabaseLockedAtStartLeavesTheMessagesForALaterRun()
        {
            _stand.ClearMailboxLock();
            _stand.MapFolder(_stand.MailFolder("Locked", "Locked one"));
            // The database must initialize before the lock. Reopen makes the service's next run
            // open it anew and so meet the lock.
            Assert.True(TORDETOR.DatabaseFactory.GetWCSDatabase().Initialize());
            FilingDatabase.Reopen();
            using (var other = new SQLiteConnection("Data Source=" + _stand.WcsDatabase))
            {
                other.Open();
                // An exclusive transaction on a second connection blocks the service's access
                // until the rollback below.
                new SQLiteCommand("BEGIN EXCLUSIVE", other).ExecuteNonQuery();
                // The service waits for the database as long as SQLite's busy timeout (30 s), then gives up the run.
                _stand.Run(null, () => false, 35);
                new SQLiteCommand("ROLLBACK", other).ExecuteNonQuery();
            }
            // Nothing was filed during the locked run. After the rollback and a cleared lock, a
            // new run must file it.
            Assert.Null(_stand.FilingStatus("Locked one"));

            _stand.ClearMailboxLock();
            Assert.True(_stand.Run(null, () => Filed("Locked one")));
        }
    }
}
