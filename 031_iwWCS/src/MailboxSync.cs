/*
 * Matches emails that a document server reports as filed against messages in the current user's
 * MAPI mailbox, and marks those messages as filed, working per server and database over a time
 * window. Invoke drives the run: it logs on to MAPI, caches the store, inbox and root folders on
 * the shared Scheduler, builds the recipient list from the user's address and distribution lists,
 * then asks each connected, sync-enabled server for candidates in the window since the last saved
 * sync time. Candidates go into a persistent backlog, are matched to mailbox messages by message
 * id and then optionally by subject, sender, attachment flag and send time, and leave the backlog
 * once marked. When a query overflows its batch limit, a catch-up range is stored and re-queried
 * into the backlog on later passes, and the backlog itself is retried on each pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using Microsoft.Win32;

using MAPIExMessage = Interop.MIVONOR.MAPIExMessage;
using MAPIExAddressEntry = Interop.MIVONOR.MAPIExAddressEntry;
using MAPIExDefaultFolders = Interop.MIVONOR.MAPIExDefaultFolders;
using weldaVo.iwObjects;
using dalveMex;
using weldaVo.Work.iwRestCloudEM;
using seldeRel;

namespace iwWCS
{
    /// <summary>
    /// Process-wide singleton; Dispose releases the mailbox folder wrapper and clears the instance,
    /// so the next access to Instance builds a fresh object that must initialise MAPI state again.
    /// </summary>
    public class MailboxSync : IDisposable
    {
        /// <summary>
        /// Per-server registry subkey root; the server display name is appended as a further
        /// subkey, so each server keeps its own last-sync value under this path.
        /// </summary>
        private const string KEY_WCS_CONFIG = "SOFTWARE\\weldaVo\\Work\\10.0\\WCS\\Config";
        private const string KEY_MBS_LAST_SYNC = "MailboxLastSync";
        /// <summary>
        /// Upper bound on candidates per server query and per backlog selection; ProcessCandidates
        /// uses its own smaller local batch of 50 for mailbox lookups.
        /// </summary>
        private const int BATCH_SIZE = 500;

        /// <summary>
        /// Created once by InitializeMapiEx after all MAPI folders are resolved; the id and subject
        /// lookups in ProcessCandidates depend on it being set.
        /// </summary>
        private MailboxSyncFolder MailboxSyncFolder { get; set; }

        /// <summary>
        /// Both are filled together by InitializeMapiEx from the MAPI current user and combined by
        /// GetDLists into the recipient filter for server queries.
        /// </summary>
        private string PrimaryUserAddress { get; set; }
        private DistLists DistLists { get; set; }

        /// <summary>
        /// Backing store for the lazily created singleton; set to null by Dispose.
        /// </summary>
        private static MailboxSync _Instance { get; set; }
        protected MailboxSync() { }
        public static MailboxSync Instance
        {
            get
            {
                // Created on first access only; later calls return the same object until Dispose
                // resets it.
                if (_Instance == null)
                {
                    _Instance = new MailboxSync();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Runs one sync pass: the guard conditions are evaluated left to right and short-circuit,
        /// so MAPI logon happens before folder initialisation, and the recipient list is built only
        /// after DistLists exists; any exception is published and ends the pass.
        /// </summary>
        public virtual void Invoke()
        {
            Log.TraceEnter();
            try
            {
                if (MailboxSyncEnabled &&
                    this.MAPILogon(Scheduler.Instance) &&
                    InitializeMapiEx(Scheduler.Instance) &&
                    TryGetDLists(out string recipients))
                {
                    // Either store may be null if the repository cannot be created or initialised;
                    // the pass still runs, but without a backlog no candidate is kept for retry
                    // and without catch-up no overflow range is recorded.
                    IWMailboxSyncBacklog backlog = GetMailboxSyncBacklog();
                    IWMailboxSyncCatchUp catchup = GetMailboxSyncCatchUp();

                    // Both window ends are shifted back by this pad. Example: last sync saved
                    // 10:00 and now 10:30 gives a query of 09:55 to 10:25 while 10:30 is saved, so
                    // the next pass starts at 10:25 and consecutive windows abut.
                    TimeSpan tsPad = new TimeSpan(0, 5, 0);

                    foreach (IWWeldaVoServer server in WServerMgr.Instance.AllServers)
                    {
                        if (server.Connected && GetMailboxSyncServerFlag(server))
                        {
                            // Null on the first sync for this server, which leaves the query
                            // without a lower bound and the upper bound unpadded.
                            var after = GetLastMailboxSyncTime(server.Display_name);
                            DateTime before = DateTime.Now;

                            bool bAllSuccess = true;
                            after = after?.Subtract(tsPad);
                            DateTime dtBefore = after == null ? before : before.Subtract(tsPad);
                            Log.Info($"{server.Display_name}: Mailbox sync request (UTC) {after?.ToUniversalTime().ToString("s")}-{dtBefore.ToUniversalTime().ToString("s")}");

                            // Compares the padded start with the unpadded current time; on failure
                            // the break leaves the server loop, so no later server is processed in
                            // this pass either.
                            if (after != null && after >= before)
                            {
                                Log.Warn("invalid time range!");
                                break;
                            }

                            foreach (string database in server.Databases)
                            {
                                // Item1 holds the candidates, Item2 whether the server call
                                // succeeded, Item3 whether more candidates existed than the batch
                                // size allowed.
                                var rsltGetCandidates = GetMailboxSyncCandidates(server, database, recipients, after, dtBefore, BATCH_SIZE);
                                if (rsltGetCandidates.Item2)
                                {
                                    IWEmailProfile[] candidates = rsltGetCandidates.Item1;
                                    bool overflow = rsltGetCandidates.Item3;
                                    Log.Info($"{database}: {candidates.Length} Mailbox sync candidates found, overflow: {overflow}");

                                    if (backlog != null)
                                    {
                                        // Candidates are stored before matching so anything not
                                        // marked in this pass stays for ProcessBacklog; a failed
                                        // add keeps the sync time from advancing.
                                        if (!backlog.Add(server.Display_name, candidates))
                                        {
                                            bAllSuccess = false;
                                        }
                                    }

                                    // OrderByDescending followed by Last picks the candidate with
                                    // the earliest CreateDate, and the range from the window start
                                    // up to that date is recorded for catch-up if it is non-empty.
                                    if (overflow && after.HasValue && candidates.Length > 0)
                                    {
                                        // There are more candidates!
                                        IWEmailProfile last = candidates.OrderByDescending(x => x.CreateDate).Last();
                                        if (catchup != null)
                                        {
                                            if (last.CreateDate > after &&
                                                !catchup.Add(server.Display_name, database, after.Value, last.CreateDate.Value))
                                            {
                                                bAllSuccess = false;
                                            }
                                        }
                                    }

                                    // Only candidates actually marked in the mailbox are returned,
                                    // so removing them leaves the unmatched ones queued in the
                                    // backlog.
                                    IWEmailProfile[] processedCandidates = ProcessCandidates(server, database, candidates);
                                    Log.Info($"{database}: {processedCandidates.Length} of {candidates.Length} Mailbox sync candidates processed");

                                    if (backlog != null)
                                    {
                                        backlog.Remove(server.Display_name, processedCandidates);
                                    }
                                }
                                else
                                {
                                    // A failed server query for any database keeps the saved time
                                    // unchanged, so the same window is requested again on the next
                                    // pass.
                                    bAllSuccess = false;
                                }
                            }

                            if (bAllSuccess)
                            {
                                // Saves the unpadded start time of this pass; the next pass
                                // subtracts the pad from it again.
                                SaveLastMailboxSyncTime(server.Display_name, before);
                            }

                            if (catchup != null)
                            {
                                // Catch-up runs before the backlog so that candidates it adds to
                                // the backlog can be processed in the same pass.
                                ProcessCatchup(recipients, catchup, backlog);
                            }
                            else
                            {
                                Log.Debug("catchup is null");
                            }

                            if (backlog != null)
                            {
                                ProcessBacklog(backlog);
                            }
                            else
                            {
                                Log.Debug("backlog is null");
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, System.String.Empty);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Resolves and caches the MAPI objects on the shared Scheduler in dependency order:
        /// default store, inbox, the inbox's parent as message root, and that folder's parent as
        /// store root. Each step runs only if its target is still null, so values are reused across
        /// passes; the first missing object is logged and makes the result false.
        /// </summary>
        private bool InitializeMapiEx(Scheduler scheduler)
        {
            Log.TraceEnter();
            bool result = true;
            try
            {
                if (scheduler?.m_MXSession != null)
                {
                    if (scheduler.m_MXDefaultStore == null)
                    {
                        scheduler.m_MXDefaultStore = scheduler.m_MXSession.DefaultStore;
                    }
                    if (scheduler.m_MXDefaultStore != null && scheduler.m_foldInbox == null)
                    {
                        scheduler.m_foldInbox = scheduler.m_MXDefaultStore.GetDefaultFolder(MAPIExDefaultFolders.Inbox);
                    }
                    if (scheduler.m_foldInbox != null && scheduler.m_MsgFolderRoot == null)
                    {
                        scheduler.m_MsgFolderRoot = scheduler.m_foldInbox.GetParentFolder();
                    }
                    if (scheduler.m_MsgFolderRoot != null && scheduler.m_Root == null)
                    {
                        scheduler.m_Root = scheduler.m_MsgFolderRoot.GetParentFolder();
                    }
                    // Distribution lists and the primary SMTP address are read from the session's
                    // current user once and kept for the life of this instance.
                    if (this.DistLists == null)
                    {
                        MAPIExAddressEntry currentUser = scheduler.m_MXSession.CurrentUser;
                        this.DistLists = new DistLists(currentUser);
                        PrimaryUserAddress = currentUser.SmtpAddress;
                    }
                }

                // Validation is a single else-if chain, so only the first missing piece is logged
                // even if several are missing.
                if (scheduler?.m_MXSession == null)
                {
                    result = false;
                    Log.Error("Missing Mapi session!");
                }
                else if (scheduler.m_MXDefaultStore == null)
                {
                    result = false;
                    Log.Error("Failed to open default store!");
                }
                else if (string.IsNullOrEmpty(scheduler.m_MXDefaultStore.EntryId))
                {
                    result = false;
                    Log.Error("Empty store id!");
                }
                else if (scheduler.m_foldInbox == null)
                {
                    result = false;
                    Log.Error("Inbox not found!");
                }
                else if (scheduler.m_MsgFolderRoot == null)
                {
                    result = false;
                    Log.Error("Message root folder not found");
                }
                else if (scheduler.m_Root == null)
                {
                    result = false;
                    Log.Error("Root folder not found");
                }

                // The sync folder wrapper is built only after every folder check passed, and a
                // null result fails initialisation so Invoke skips the pass.
                if (this.MailboxSyncFolder == null && result == true)
                {
                    this.MailboxSyncFolder = MailboxSyncFolder.Create(Scheduler.Instance.m_Root, Scheduler.Instance.m_MsgFolderRoot);
                    if (this.MailboxSyncFolder == null)
                    {
                        result = false;
                    }
                }
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e, e.Message);
                result = false;
            }
            Log.TraceExit();
            return result;
        }

        private bool MailboxSyncEnabled => ConfigFileReader.EnableMailboxSync;

        /// <summary>
        /// Asks the server's settings agent whether mailbox sync is switched on for that server;
        /// the backlog and catch-up passes check the same flag.
        /// </summary>
        private bool GetMailboxSyncServerFlag(IWWeldaVoServer server)
        {
            Log.TraceEnter();
            bool result = server.RestAgency.SettingAgent.GetMailboxSyncSetting();
            Log.TraceExit($"result: {result}");
            return result;
        }

        /// <summary>
        /// Queries one database for filed emails addressed to the recipient list within the window,
        /// stamping each result with the server display name so backlog entries can later be
        /// grouped by server. Success is read from the agent's status after the call.
        /// </summary>
        private Tuple<IWEmailProfile[], bool, bool> GetMailboxSyncCandidates(IWWeldaVoServer server, string database, string recipients, DateTime? after, DateTime before, int batchSize)
        {
            Log.TraceEnter();
            IWRestEmailAgent emailAgent = server.RestAgency.EmailAgent;
            IWEmailProfile[] results = emailAgent.GetMailboxSyncCandidates(database, after, before, recipients, batchSize, out bool overflow);
            Array.ForEach(results, e => e.ServerName = server.Display_name);
            var status = emailAgent as IWRestAgentStatus;
            Log.TraceExit();
            return new Tuple<IWEmailProfile[], bool, bool>(results, status.Succeeded, overflow);
        }

        /// <summary>
        /// Matches candidates to mailbox messages in slices of 50. Message ids are wrapped in angle
        /// brackets for the mailbox lookup, so both "abc@x" and "&lt;abc@x&gt;" become
        /// "&lt;abc@x&gt;", while matching strips brackets from both sides. Candidates not marked
        /// by id in each slice go to the subject and sender fallback. An exception stops further
        /// slices but still returns those already processed.
        /// </summary>
        private IWEmailProfile[] ProcessCandidates(IWWeldaVoServer server, string database, IWEmailProfile[] candidates)
        {
            Log.TraceEnter();
            List<IWEmailProfile> processedCandidates = new List<IWEmailProfile>();

            int BATCH_SIZE = 50;

            Log.Info($"ProcessCandidates {BATCH_SIZE}");

            try
            {
                if (candidates != null && candidates.Length > 0)
                {
                    for (int i = 0; i < candidates.Length; i += BATCH_SIZE)
                    {
                        // Example: with 120 candidates the slices start at 0, 50 and 100 with
                        // counts 50, 50 and 20.
                        int count = candidates.Length - i;
                        if (count > BATCH_SIZE)
                        {
                            count = BATCH_SIZE;
                        }

                        IWEmailProfile[] batch = new IWEmailProfile[count];
                        Array.Copy(candidates, i, batch, 0, count);

                        var messageids = new List<string>();

                        foreach (var c in batch)
                        {
                            if (!string.IsNullOrEmpty(c.MsgId))
                            {
                                var messageid = "<" + c.MsgId.TrimStart('<').TrimEnd('>') + ">";
                                messageids.Add(messageid);
                            }
                        }

                        Log.Info($"{messageids.Count} of {batch.Length} candidates have message ids");

                        // A slice whose candidates all lack message ids skips the id lookup
                        // entirely and goes straight to the fallback below.
                        if (messageids.Count > 0)
                        {
                            var result = this.MailboxSyncFolder.GetMessages(messageids.ToArray()) as object[];
                            if (result != null)
                            {
                                Log.Info($"{result.Length} of {messageids.Count} messages with matched message ids found in mailbox");

                                if (result.Length > 0)
                                {
                                    foreach (MAPIExMessage message in result)
                                    {
                                        Log.Debug("try to find the matched candidate for message: " + message.MessageId + ", \"" + message.Subject + "\"");
                                        var frmtMsgId = message.MessageId.TrimStart('<').TrimEnd('>') ?? "";
                                        // Several candidates can share one message id; all of them
                                        // are passed together and are counted as processed if any
                                        // one of them was marked.
                                        var bmatch = batch.Where(x => (x.MsgId?.TrimStart('<').TrimEnd('>') ?? string.Empty) == frmtMsgId).ToArray();
                                        if (bmatch != null && bmatch.Length > 0)
                                        {
                                            Log.Debug("found the matched candidate for message: " + message.MessageId);
                                            if (ProcessCandidate(server, database, bmatch, message))
                                            {
                                                Array.ForEach(bmatch, x => processedCandidates.Add(x));
                                            }
                                        }
                                        else
                                        {
                                            Log.Debug($"no candidate found for the message: {message.MessageId}");
                                        }
                                        // Each returned message is detached after use whether or
                                        // not a candidate matched it.
                                        message.Detach();
                                    }
                                }
                            }
                        }

                        // Uses the running list, so candidates marked by id in this slice are
                        // excluded from the fallback.
                        var unmatchedCandidates = batch.Where(x => !processedCandidates.Contains(x)).ToArray();
                        processedCandidates.AddRange(ProcessCandidatesWithSubjectAndSender(server, database, unmatchedCandidates));

                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, System.String.Empty);
            }

            Log.TraceExit($"processed count: {processedCandidates.Count}");
            return processedCandidates.ToArray();
        }
        /// <summary>
        /// Fallback matching by subject, first sender, attachment flag and send time; returns
        /// nothing when the subject search option is disabled.
        /// </summary>
        private IWEmailProfile[] ProcessCandidatesWithSubjectAndSender(IWWeldaVoServer server, string database, IWEmailProfile[] candidates)
        {
            Log.TraceEnter();
            List<IWEmailProfile> filedMsgs = new List<IWEmailProfile>();
            if (!ConfigFileReader.EnableMailboxSyncSubjectSearch)
            {
                Log.Debug("MailboxSyncSubjectSearch Disabled");
                return filedMsgs.ToArray();
            }

            if (candidates.Length > 0)
            {
                var result = this.MailboxSyncFolder.GetMessages(candidates) as object[];
                if (result != null)
                {
                    Log.Info($"{result.Length} of {candidates.Length} messages with matched subjects and senders found in mailbox");

                    if (result.Length > 0)
                    {
                        List<MAPIExMessage> messages = Array.ConvertAll(result, x => (x as MAPIExMessage)).ToList();

                        // The filter is evaluated lazily per candidate, so a message already
                        // consumed by an earlier candidate is no longer offered to later ones.
                        foreach (IWEmailProfile candidate in candidates.Where(x => messages.Exists(y => IsMatch(x, y))))
                        {
                            MAPIExMessage[] matches = messages.Where(x => IsMatch(candidate, x)).ToArray();
                            if (matches.Length == 0)
                            {
                                filedMsgs.Add(candidate);
                            }
                            else if (ProcessCandidate(server, database, candidate, matches[0]))
                            {
                                if (matches.Length > 1)
                                {
                                    Log.Warn("Multiple emails match, marking first item");
                                    StatCollector.IncrementSubjectOverflow();
                                }
                                filedMsgs.Add(candidate);
                                matches[0].Detach();
                                messages.Remove(matches[0]);
                            }
                        }

                        // Messages still in the pool, whether unmatched or left after failed
                        // marking, are detached here.
                        messages.ForEach(x => x.Detach());
                    }
                }
            }
            Log.TraceExit();
            return filedMsgs.ToArray();
        }

        /// <summary>
        /// Builds a display path from the first filing location returned for the document, joining
        /// folder names with backslashes, and returns the id of the last folder in that chain as
        /// the filing location. Example: locations Clients\Acme plus two others give "Clients\Acme
        /// (+2)". No locations give an empty path and an empty id, which callers treat as not
        /// filed.
        /// </summary>
        private static string GetDocumentPathAndLocation(IWWeldaVoServer server, string database, string docId, out string filingLocation)
        {
            Log.TraceEnter();
            StringBuilder strDocPath = new StringBuilder();
            WObject iwObj = new WObject(database, docId);
            var recs = server.RestAgency.DocumentAgent.GetDocumentPath(iwObj);
            string iFolderId = string.Empty;

            if (recs != null && recs.Length > 0)
            {
                // If multiple locations, get the first one
                var folders = (object[])recs[0];
                for (int i = 0; i < folders.Length; i++)
                {
                    IWFolder folder = folders[i] as IWFolder;

                    if (i == folders.Length - 1)
                    {
                        strDocPath.Append(folder.Name ?? "");
                    }
                    else
                    {
                        strDocPath.Append(folder.Name + "\\");
                    }

                    iFolderId = folder.ID;
                }

                if (recs.Length > 1)
                {
                    strDocPath.Append(string.Format(" (+{0})", recs.Length - 1));
                }
            }

            filingLocation = iFolderId;
            Log.TraceExit();
            return strDocPath.ToString();
        }

        /// <summary>
        /// Requires an exact, case-sensitive subject match, the candidate's first From address
        /// equal to the sender SMTP address ignoring case, the same attachment flag, and send times
        /// at most 5 seconds apart. Example: sent 10:00:03 against submitted 10:00:07 is 4 seconds
        /// and matches; 10:00:09 is 6 seconds and does not.
        /// </summary>
        private bool IsMatch(IWEmailProfile candidate, MAPIExMessage message)
        {
            bool match = false;
            if (candidate != null && message != null)
            {
                long interval = new TimeSpan(0, 0, 5).Ticks;
                match = candidate.Subject == message.Subject &&
                              candidate.From?.Length > 0 &&
                              string.Compare(candidate.From[0], message.SenderSMTPAddress, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                              ((IWDocument)candidate).HasAttachment == message.HasAttachments &&
                              (Math.Abs(candidate.SentDate.Subtract(message.ClientSubmitTime).Ticks) <= interval);
            }
            return match;
        }

        /// <summary>
        /// Retries stored candidates per connected, sync-enabled server and database, up to
        /// BATCH_SIZE each, marks what it can, removes those from the backlog and records a retry
        /// for the rest.
        /// </summary>
        private void ProcessBacklog(IWMailboxSyncBacklog backlog)
        {
            Log.TraceEnter();
            Log.Info("start Mailbox sync backlog processing ...");

            // The backlog is first pruned through its Remove overload that takes the configured
            // retry count, before any entries are selected.
            backlog.Remove(ConfigFileReader.RetryCount);

            List<IWEmailProfile> processedCandidates = new List<IWEmailProfile>();
            foreach (IWWeldaVoServer server in WServerMgr.Instance.AllServers)
            {
                if (server.Connected && GetMailboxSyncServerFlag(server))
                {
                    foreach (string database in server.Databases)
                    {
                        IWEmailProfile[] batch = backlog.Select(server.Display_name, database, BATCH_SIZE);
                        // Keeps one entry per server, database and document id, taking the first
                        // of any duplicates.
                        IWEmailProfile[] candidates = batch.GroupBy(x => new { x.ServerName, x.Database, x.ID }).Select(y => y.First()).ToArray();
                        processedCandidates.AddRange(ProcessCandidates(server, database, candidates));
                        // The processed list accumulates across databases and servers, so this
                        // count and the Remove call below include items from earlier databases in
                        // the loop.
                        Log.Info($"{database}: {processedCandidates.Count} of {candidates.Length} Mailbox sync candidates processed");

                        backlog.Remove(server.Display_name, processedCandidates.ToArray());

                        var notProcessed = batch.Where(x => !processedCandidates.Contains(x));
                        backlog.UpdateRetryCount(server.Display_name, notProcessed.ToArray());
                    }
                }
            }

            Log.Info($"{backlog.Count} items remaining in Mailbox sync backlog");
            Log.TraceExit();
        }

        /// <summary>
        /// Re-queries stored overflow ranges per server and database and moves the results into the
        /// backlog instead of matching them directly, so ProcessBacklog handles them afterwards.
        /// </summary>
        private void ProcessCatchup(string recipients, IWMailboxSyncCatchUp catchup, IWMailboxSyncBacklog backlog)
        {
            Log.TraceEnter();
            Log.Info("start Mailbox sync catchup processing ...");

            foreach (IWWeldaVoServer server in WServerMgr.Instance.AllServers)
            {
                if (server.Connected && GetMailboxSyncServerFlag(server))
                {
                    foreach (string database in server.Databases)
                    {
                        var range = catchup.Select(server.Display_name, database);
                        if (range != null)
                        {
                            int id = range.Item1;
                            DateTime after = range.Item2;
                            DateTime before = range.Item3;

                            // An empty or inverted range has nothing left to fetch and is dropped.
                            if (after >= before)
                            {
                                catchup.Remove(id);
                            }
                            else
                            {
                                Log.Info(server.Display_name + ": Mailbox sync request (UTC) " + after.ToUniversalTime().ToString("s") + "-" + before.ToUniversalTime().ToString("s"));
                                var rsltGetCandidates = GetMailboxSyncCandidates(server, database, recipients, after, before, BATCH_SIZE);
                                if (rsltGetCandidates.Item2)
                                {
                                    IWEmailProfile[] candidates = rsltGetCandidates.Item1;
                                    bool overflow = rsltGetCandidates.Item3;
                                    Log.Info($"{database}: {candidates.Length} Mailbox sync candidates found, overflow: {overflow}");

                                    // Without a backlog, or when adding fails, the range is
                                    // neither updated nor removed, so it is tried again on a later
                                    // pass.
                                    bool added = backlog != null && backlog.Add(server.Display_name, candidates);

                                    if (added && overflow)
                                    {
                                        // Updated range with new after
                                        IWEmailProfile last = candidates.OrderByDescending(x => x.CreateDate).Last();
                                        // Keeps the range start and moves its end to the earliest
                                        // CreateDate among the fetched candidates for the next
                                        // query of this range.
                                        catchup.Update(id, after, last.CreateDate.Value);
                                    }
                                    else if (added)
                                    {
                                        // No more candidates
                                        // Remove this entry from query
                                        catchup.Remove(id);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            Log.Info($"{catchup.Count} remaining in catchup");
            Log.TraceExit();
        }

        /// <summary>
        /// Marks one message for one candidate found by subject and sender; marking is only tried
        /// when the candidate has a non-empty filing path, and the subject statistic is counted
        /// whenever that path exists.
        /// </summary>
        private bool ProcessCandidate(IWWeldaVoServer server, string database, IWEmailProfile candidate, MAPIExMessage message)
        {
            Log.TraceEnter("sync " + candidate.ID + ", "+ message.Subject);
            bool result = false;
            string filingLocation;
            string filingPath = GetDocumentPathAndLocation(server, database, candidate.ID, out filingLocation);
            if (!string.IsNullOrEmpty(filingPath))
            {
                result = MarkMessageFiled(message, candidate, filingLocation, filingPath);
                StatCollector.IncrementMBSSubjectCount();
            }
            Log.TraceExit($"return : {result}");
            return result;
        }

        /// <summary>
        /// Tries every candidate that shares the message id and returns true if any marking
        /// succeeded; the message-id statistic is counted for each candidate with a filing path,
        /// whether or not marking succeeded.
        /// </summary>
        private bool ProcessCandidate(IWWeldaVoServer server, string database, IWEmailProfile[] candidates, MAPIExMessage message)
        {
            Log.TraceEnter();
            bool result = false;
            foreach (var candidate in candidates)
            {
                Log.Info("Sync " + candidate.ID + ", " + message.Subject);
                string filingLocation;
                string filingPath = GetDocumentPathAndLocation(server, database, candidate.ID, out filingLocation);
                if (!string.IsNullOrEmpty(filingPath))
                {
                    Log.Info("Sync filingPath: " + filingPath);
                    if (MarkMessageFiled(message, candidate, filingLocation, filingPath))
                    {
                        result = true;
                    }

                    StatCollector.IncrementMBSMessageidCount();
                }
                else
                {
                    Log.Info("Sync filingPath is empty or null");
                }
            }
            Log.TraceExit($"return : {result}");
            return result;
        }

        /// <summary>
        /// Builds filing information from the candidate id, the display path, the candidate's
        /// creation date and status code 2, then hands it with the folder id to the mark-as-filed
        /// handler. Null inputs or an exception give false.
        /// </summary>
        protected bool MarkMessageFiled(MAPIExMessage message, IWEmailProfile candidate, string sFilingLocationId, string sFilingPath)
        {
            Log.TraceEnter();
            try
            {
                if (message != null && candidate != null)
                {
                    ItemFiledInfo EMMItemFiledInfo = new ItemFiledInfo();
                    EMMItemFiledInfo.DocumentId = candidate.ID;
                    EMMItemFiledInfo.FilingFolder = sFilingPath;
                    EMMItemFiledInfo.FilingDate = candidate.CreateDate.Value;
                    EMMItemFiledInfo.FilingStatusCode = 2;

                    bool result = MarkAsFiledHandler.MarkMessageAsFiled(message, EMMItemFiledInfo, sFilingLocationId);
                    Log.Info("the message: \"" + message.Subject + "\" from " + message.SenderSMTPAddress + " synced.");
                    return result;
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
            }
            Log.TraceExit();
            return false;
        }


        /// <summary>
        /// Delegates logon to the shared Scheduler so the session it opens is the one
        /// InitializeMapiEx reads.
        /// </summary>
        private bool MAPILogon(Scheduler scheduler)
        {
            Log.TraceEnter();
            var result = scheduler.MAPILogon();
            Log.TraceExit($"result: {result}");
            return result;
        }

        /// <summary>
        /// Reads the per-server last sync value from the current user's registry hive; a missing or
        /// empty value returns null, which Invoke treats as the first sync.
        /// </summary>
        private DateTime? GetLastMailboxSyncTime(string server)
        {
            Log.TraceEnter();
            DateTime? dt = null;
            string value = RegistryHandler.GetStringValue(Registry.CurrentUser, KEY_WCS_CONFIG + '\\' + server, KEY_MBS_LAST_SYNC, string.Empty);
            if (!string.IsNullOrEmpty(value))
            {
                var str = WRestJsonConvert.DeserializeDateTime(value);
                dt = new DateTime?(str);
            }
            Log.TraceExit("last sync : " + dt?.ToUniversalTime().ToString("s"));
            return dt;
        }

        /// <summary>
        /// Writes the value in the format that GetLastMailboxSyncTime deserialises.
        /// </summary>
        private void SaveLastMailboxSyncTime(string server, DateTime sync)
        {
            RegistryHandler.SetStringValue(KEY_WCS_CONFIG + '\\' + server, KEY_MBS_LAST_SYNC, WRestJsonConvert.SerializeDateTime(sync));
        }

        /// <summary>
        /// Creates and initialises a repository wrapper and asks it for the backlog object; any
        /// failure returns null, which makes Invoke run without a backlog.
        /// </summary>
        private IWMailboxSyncBacklog GetMailboxSyncBacklog()
        {
            IWMailboxSyncBacklog backlog = null;
            IEFSWrapper repositoryWrapper = ObjectsCreator.CreateEFSWrapper();
            if (repositoryWrapper == null)
            {
                Log.Warn("Failed to create WCS repository");
                Log.TraceExit();
                return backlog;
            }

            if (!repositoryWrapper.Initialize())
            {
                Log.Warn("Failed to initialize WCS repository");
                Log.TraceExit();
                return backlog;
            }

            try
            {
                var repository = repositoryWrapper as weldaVo.IWInterfaces.IWWcsRepository;
                if (repository != null)
                {
                    backlog = (repository.GetBusinessObject(EFS_BUSINESSOBJECT.EFS_BUSINESSOBJECT_MAILBOX_SYNC_BACKLOG) as IWMailboxSyncBacklog);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
                Log.Error("Failed to GetBusinessObject ");
                Log.TraceExit();
            }
            return backlog;
        }

        /// <summary>
        /// Same pattern as GetMailboxSyncBacklog with a fresh wrapper, returning the catch-up store
        /// or null on any failure.
        /// </summary>
        private IWMailboxSyncCatchUp GetMailboxSyncCatchUp()
        {
            IWMailboxSyncCatchUp catchup = null;
            IEFSWrapper repositoryWrapper = ObjectsCreator.CreateEFSWrapper();
            if (repositoryWrapper == null)
            {
                Log.Warn("Failed to create WCS repository");
                Log.TraceExit();
                return catchup;
            }

            if (!repositoryWrapper.Initialize())
            {
                Log.Warn("Failed to initialize WCS repository");
                Log.TraceExit();
                return catchup;
            }

            try
            {
                var repository = repositoryWrapper as weldaVo.IWInterfaces.IWWcsRepository;
                if (repository != null)
                {
                    catchup = (repository.GetBusinessObject(EFS_BUSINESSOBJECT.EFS_BUSINESSOBJECT_MAILBOX_SYNC_CATCHUP) as IWMailboxSyncCatchUp);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
                Log.Error("Failed to GetBusinessObject");
                Log.TraceExit();
            }
            return catchup;
        }

        /// <summary>
        /// Returns false when building the list throws, for instance when DistLists has not been
        /// set, or when the result is null.
        /// </summary>
        protected bool TryGetDLists(out string sDLists)
        {
            sDLists = null;
            try
            {
                sDLists = GetDLists();
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e, e.Message);
            }

            return sDLists != null;
        }

        /// <summary>
        /// Puts the primary address first and appends the distribution lists after a comma when
        /// present, for example "user@x" or "user@x,list1,list2" depending on what the list object
        /// renders.
        /// </summary>
        private string GetDLists()
        {
            string sRet = String.Empty;
            string sDLists = this.DistLists.ToString();
            if (String.IsNullOrEmpty(sDLists))
                sRet = PrimaryUserAddress;
            else
                sRet = PrimaryUserAddress + "," + sDLists;
            return sRet;
        }

        /// <summary>
        /// Releases the sync folder and clears the singleton, so the next Instance access starts
        /// without cached folder, address or list state.
        /// </summary>
        public void Dispose()
        {
            Log.Debug("MailboxSync Dispose");
            this.MailboxSyncFolder?.Dispose();
            this.MailboxSyncFolder = null;
            _Instance = null;
        }
    }
}
