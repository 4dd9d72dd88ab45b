// Stand-in for the MAPI wrapper library's folder class, search folders included, over one folder directory of the file-backed mailbox.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Interop.MIVONOR
{
    /// <summary>
    /// A mail folder or search folder. A search folder keeps its criteria in its folder.json; its
    /// content is worked out from the store each time it is read (see SearchCriteria). Message
    /// lists come back as an object[] of MAPIExMessage.
    /// </summary>
    public class MAPIExFolder : IMAPIExFolder
    {
        private const string EmsClass = "IPM.Note.WorkSite.Ems";

        private readonly MAPIExStore m_store;
        private MAPIExCursor m_searchCursor;

        internal MAPIExFolder(FolderRecord record, MAPIExStore store)
        {
            Record = record;
            m_store = store;
        }

        internal FolderRecord Record { get; private set; }

        internal bool IsPrimaryMailbox { get; private set; }

        public string EntryId => Record.EntryId;

        public string Name => Current.Name;

        public MAPIExStore Store => m_store;

        public MAPIExSession Session => m_store.Session;

        /// <summary>"\\Store name\Folder\Sub-folder", counted from the top of the information store.</summary>
        public string FullFolderPath
        {
            get
            {
                var names = new List<string>();
                for (MAPIExFolder folder = this; folder != null && !IsTop(folder.Record.Dir); folder = folder.GetParentFolder())
                {
                    names.Insert(0, folder.Name);
                }
                return "\\\\" + m_store.DisplayName + (names.Count > 0 ? "\\" + string.Join("\\", names) : "");
            }
        }

        public int ContentCountFromOnline => Contents().Count;

        public bool IsSearchCriteriaEmpty => Current.Search == null;

        /// <summary>The parent folder; null for the store root.</summary>
        public MAPIExFolder GetParentFolder()
        {
            if (SameDir(Record.Dir, m_store.Record.Dir))
            {
                return null;
            }
            return new MAPIExFolder(MailboxStore.ReadFolder(Path.GetDirectoryName(Record.Dir), null), m_store);
        }

        /// <summary>Opens the sub-folder of this name, making it (of the given type, 2 for a search folder) when there is none.</summary>
        public MAPIExFolder CreateFolder(string sName, int nFolderType)
        {
            lock (MailboxStore.Sync)
            {
                FolderRecord folder = MailboxStore.SubFolders(Record.Dir).FirstOrDefault(f => string.Equals(f.Name, sName, StringComparison.OrdinalIgnoreCase))
                    ?? MailboxStore.CreateFolder(Record.Dir, sName, nFolderType);
                return new MAPIExFolder(folder, m_store);
            }
        }

        /// <summary>Removes the folder with its messages and sub-folders; the store root cannot be removed.</summary>
        public void DeleteFolder()
        {
            if (SameDir(Record.Dir, m_store.Record.Dir))
            {
                throw new InvalidOperationException("The root folder of a store cannot be deleted.");
            }
            lock (MailboxStore.Sync)
            {
                Directory.Delete(Record.Dir, true);
            }
        }

        public void Detach()
        {
        }

        public void ParentMailboxType(bool bPrimaryMailbox)
        {
            IsPrimaryMailbox = bPrimaryMailbox;
        }

        /// <summary>A new hidden (associated) message whose subject is its class; it is stored by SaveChanges.</summary>
        public MAPIExMessage CreateAssociatedMessage(string sMessageClass)
        {
            var record = new MessageRecord
            {
                EntryId = MailboxStore.NewEntryId(),
                SearchKey = Guid.NewGuid().ToString("N").ToUpperInvariant(),
                MessageClass = sMessageClass,
                Subject = sMessageClass,
                Associated = true
            };
            record.FilePath = Path.Combine(Record.Dir, record.EntryId + ".json");
            return new MAPIExMessage(record, m_store);
        }

        public MAPIExMessage FindAssociatedMessage(string sMessageClass, bool bCreate)
        {
            MessageRecord record = Associated(sMessageClass).FirstOrDefault();
            if (record != null)
            {
                return new MAPIExMessage(record, m_store);
            }
            return bCreate ? CreateAssociatedMessage(sMessageClass) : null;
        }

        public object GetAllAssociatedMessages(string sMessageClass)
        {
            return Associated(sMessageClass).Select(m => (object)new MAPIExMessage(m, m_store)).ToArray();
        }

        /// <summary>Of the associated messages of this class that share a subject, keeps the first and deletes the others.</summary>
        public void DeleteDuplicateAssociatedMessages(string sMessageClass)
        {
            lock (MailboxStore.Sync)
            {
                foreach (var group in Associated(sMessageClass).GroupBy(m => m.Subject ?? ""))
                {
                    foreach (MessageRecord duplicate in group.Skip(1))
                    {
                        File.Delete(duplicate.FilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Makes this a search folder for the inbox filer over the scope folder: messages of the last
        /// nDaysToRegress days (0: all) outside Drafts, Outbox and Deleted Items, whose
        /// ProcessInboxFiler and ProcessSentFiler are not "FALSE", that are not filed yet, and whose
        /// subject holds sTagPrefix, or a recipient address holds one of the ';'-separated
        /// sEmailDomains, or (bit 1 of nTransposeHeader) that carry the send-and-file locations, or
        /// (bit 2) the send-and-file firm ID. The content is always worked out anew, so
        /// bRetainContent changes nothing.
        /// </summary>
        public bool SetInboxFilerSearchCriteria(string sTagPrefix, string sEmailDomains, int nDaysToRegress, string sScopeEntryId, bool bRetainContent, int nTransposeHeader)
        {
            var criteria = NewCriteria("InboxFiler", sScopeEntryId, nDaysToRegress, MAPIExDefaultFolders.Drafts, MAPIExDefaultFolders.Outbox, MAPIExDefaultFolders.DeletedItems);
            criteria.All.Add(new SearchClause("AppFiling:ProcessInboxFiler", SearchOp.NotEqual, "FALSE"));
            criteria.All.Add(new SearchClause("AppFiling:ProcessSentFiler", SearchOp.NotEqual, "FALSE"));
            criteria.All.Add(new SearchClause("MessageClass", SearchOp.NotStartsWith, EmsClass + ".Filed"));
            if (!string.IsNullOrEmpty(sTagPrefix))
            {
                criteria.Any.Add(new SearchClause("Subject", SearchOp.Contains, sTagPrefix));
            }
            foreach (string sDomain in (sEmailDomains ?? "").Split(';').Where(d => d.Trim().Length > 0))
            {
                criteria.Any.Add(new SearchClause("Recipients", SearchOp.Contains, sDomain.Trim()));
            }
            if ((nTransposeHeader & 1) != 0)
            {
                criteria.Any.Add(new SearchClause("PublicStrings:weldaVo.SendAndFile.FilingLocations", SearchOp.Exists, null));
            }
            if ((nTransposeHeader & 2) != 0)
            {
                criteria.Any.Add(new SearchClause("PublicStrings:weldaVo.SendAndFile.FilingLocations.FirmID", SearchOp.Exists, null));
            }
            return SaveCriteria(criteria);
        }

        /// <summary>Search folder for messages whose PublicStrings property RetryFiling is "TRUE".</summary>
        public bool SetRetryFilingSearchCriteria(string sScopeEntryId)
        {
            var criteria = NewCriteria("RetryFiling", sScopeEntryId, 0);
            criteria.All.Add(new SearchClause("PublicStrings:RetryFiling", SearchOp.Equal, "TRUE"));
            return SaveCriteria(criteria);
        }

        /// <summary>Search folder for messages marked as queued (class IPM.Note.WorkSite.Ems.Queued…).</summary>
        public bool SetQueuedMessageSearchCriteria(string sScopeEntryId)
        {
            var criteria = NewCriteria("Queued", sScopeEntryId, 0);
            criteria.All.Add(new SearchClause("MessageClass", SearchOp.StartsWith, EmsClass + ".Queued"));
            return SaveCriteria(criteria);
        }

        /// <summary>As SetQueuedMessageSearchCriteria, for messages queued with this database GUID.</summary>
        public bool SetQueuedMessageSearchCriteriaWithDbGuid(string sScopeEntryId, string sDatabaseGuid)
        {
            var criteria = NewCriteria("Queued", sScopeEntryId, 0);
            criteria.All.Add(new SearchClause("MessageClass", SearchOp.StartsWith, EmsClass + ".Queued"));
            criteria.All.Add(new SearchClause("AppFiling:FilingDatabaseGUID", SearchOp.Equal, sDatabaseGuid));
            return SaveCriteria(criteria);
        }

        /// <summary>Search folder for the messages of the last nDaysToRegress days (0: all) outside Drafts and Outbox.</summary>
        public bool SetMailboxSyncSearchCriteria(int nDaysToRegress, string sScopeEntryId)
        {
            return SaveCriteria(NewCriteria("MailboxSync", sScopeEntryId, nDaysToRegress, MAPIExDefaultFolders.Drafts, MAPIExDefaultFolders.Outbox));
        }

        /// <summary>The first nCount messages of the folder, oldest first; later pages come from GetNextItemsFromInboxFilerSearchFolder.</summary>
        public object GetItemsFromInboxFilerSearchFolder(int nCount)
        {
            m_searchCursor = new MAPIExCursor(Contents().Select(m => m.EntryId).ToList());
            return NextPage(m_searchCursor, nCount);
        }

        public object GetNextItemsFromInboxFilerSearchFolder(int nCount)
        {
            return m_searchCursor == null ? GetItemsFromInboxFilerSearchFolder(nCount) : NextPage(m_searchCursor, nCount);
        }

        /// <summary>The messages of the folder with one of these Message-IDs.</summary>
        public object GetItemsFromMBSSearchFoldBasedOnMSGID(string[] sMessageIds)
        {
            var ids = new HashSet<string>(sMessageIds ?? new string[0], StringComparer.OrdinalIgnoreCase);
            return Wrap(Contents().Where(m => m.MessageId != null && ids.Contains(m.MessageId)));
        }

        /// <summary>The messages of the folder matching one of the "subject,sender address" keys (the sender after the last comma).</summary>
        public object GetItemsFromMBSSearchFoldBasedOnSubAndSender(string[] sSubjectAndSenders)
        {
            var keys = (sSubjectAndSenders ?? new string[0]).Where(k => k != null && k.Contains(",")).ToList();
            return Wrap(Contents().Where(m => keys.Exists(k =>
                k.Substring(0, k.LastIndexOf(',')) == (m.Subject ?? "") &&
                string.Equals(k.Substring(k.LastIndexOf(',') + 1), m.SenderSMTPAddress, StringComparison.OrdinalIgnoreCase))));
        }

        /// <summary>Up to nCount messages of this folder whose PublicStrings property RetryFilingMappedFolder is "TRUE".</summary>
        public object GetItemsForRetryFiling(int nCount)
        {
            return Wrap(Contents().Where(m => string.Equals(m.GetString(MessageRecord.PublicStrings, "RetryFilingMappedFolder"), "TRUE", StringComparison.OrdinalIgnoreCase)).Take(nCount));
        }

        /// <summary>
        /// Pages (through oCursor, made at the first call) over the messages of this folder not yet
        /// filed to this location: a message is left out when its class is one of the ';' or ','
        /// separated sExcludedMessageClasses, when bExcludeEEMessages is set and its class is an
        /// IPM.Note.WorkSite.Ems one, or when it is filed or queued and its filing locations (or
        /// FilingFolderID) hold sFolderMoniker or sFolderPath. sReserved and bReserved change nothing.
        /// </summary>
        public object GetUnfiledItems(string sReserved, string sFolderMoniker, string sFolderPath, string sExcludedMessageClasses, int nCount, ref MAPIExCursor oCursor, bool bReserved, bool bExcludeEEMessages)
        {
            if (oCursor == null)
            {
                var excluded = (sExcludedMessageClasses ?? "").Split(';', ',').Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
                oCursor = new MAPIExCursor(Contents()
                    .Where(m => !excluded.Exists(c => string.Equals(c, m.MessageClass, StringComparison.OrdinalIgnoreCase)))
                    .Where(m => !(bExcludeEEMessages && (m.MessageClass ?? "").StartsWith(EmsClass, StringComparison.OrdinalIgnoreCase)))
                    .Where(m => !IsFiledTo(m, sFolderMoniker, sFolderPath))
                    .Select(m => m.EntryId).ToList());
            }
            return NextPage(oCursor, nCount);
        }

        private static bool IsFiledTo(MessageRecord message, string sFolderMoniker, string sFolderPath)
        {
            string sClass = message.MessageClass ?? "";
            int nStatus = message.GetInt(MessageRecord.AppFiling, "FilingStatusCode", 0);
            bool bFiledOrQueued = nStatus == 1 || nStatus == 2
                || sClass.StartsWith(EmsClass + ".Filed", StringComparison.OrdinalIgnoreCase)
                || sClass.StartsWith(EmsClass + ".Queued", StringComparison.OrdinalIgnoreCase);
            string sLocations = string.Join(";", message.GetString(MessageRecord.AppFiling, "FilingLocations"), message.GetString(MessageRecord.AppFiling, "FilingLocation"), message.GetString(MessageRecord.AppFiling, "FilingFolderID"));
            return bFiledOrQueued && new[] { sFolderMoniker, sFolderPath }.Any(s => !string.IsNullOrEmpty(s) && sLocations.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private FolderRecord Current => Record = MailboxStore.Refresh(Record);

        /// <summary>The normal messages of the folder: its search results for a search folder.</summary>
        private List<MessageRecord> Contents()
        {
            FolderRecord folder = Current;
            return folder.Search != null ? MailboxStore.Search(m_store.Record, folder.Search) : MailboxStore.Messages(folder.Dir, false);
        }

        private IEnumerable<MessageRecord> Associated(string sMessageClass)
        {
            return MailboxStore.Messages(Record.Dir, true).Where(m => string.Equals(m.MessageClass, sMessageClass, StringComparison.OrdinalIgnoreCase));
        }

        private static SearchCriteria NewCriteria(string sKind, string sScopeEntryId, int nDaysBack, params MAPIExDefaultFolders[] excluded)
        {
            return new SearchCriteria { Kind = sKind, ScopeEntryId = sScopeEntryId, DaysBack = nDaysBack, ExcludeDefaultFolders = excluded.ToList() };
        }

        private bool SaveCriteria(SearchCriteria criteria)
        {
            FolderRecord folder = Current;
            folder.FolderType = FolderRecord.SearchFolder;
            folder.Search = criteria;
            MailboxStore.WriteFolder(folder);
            m_searchCursor = null;
            return true;
        }

        private object NextPage(MAPIExCursor cursor, int nCount)
        {
            var page = new List<object>();
            while (page.Count < nCount && cursor.Position < cursor.EntryIds.Count)
            {
                MAPIExMessage message = m_store.OpenMessage(cursor.EntryIds[cursor.Position++]);
                if (message != null)
                {
                    page.Add(message);
                }
            }
            return page.ToArray();
        }

        private object Wrap(IEnumerable<MessageRecord> messages)
        {
            return messages.Select(m => (object)new MAPIExMessage(m, m_store)).ToArray();
        }

        private bool IsTop(string sDir)
        {
            return SameDir(sDir, m_store.Record.Dir) || SameDir(sDir, Path.Combine(m_store.Record.Dir, MailboxStore.IpmSubtree));
        }

        private static bool SameDir(string sDir1, string sDir2)
        {
            return string.Equals(Path.GetFullPath(sDir1).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(sDir2).TrimEnd(Path.DirectorySeparatorChar), StringComparison.Ordinal);
        }
    }
}
