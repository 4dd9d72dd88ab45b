// Stand-in for the MAPI wrapper library's message store class, over one store folder of the file-backed mailbox.
using System;

namespace Interop.MIVONOR
{
    /// <summary>
    /// A message store. Folders and messages are found by entry ID anywhere in the store; a
    /// missing one gives null. Opening "from online" reads the same files as a cached open.
    /// </summary>
    public class MAPIExStore : IMAPIExStore
    {
        internal MAPIExStore(StoreRecord record, MAPIExSession session)
        {
            Record = record;
            Session = session;
        }

        internal StoreRecord Record { get; }

        internal MAPIExSession Session { get; }

        public string EntryId => Record.EntryId;

        public string DisplayName => Record.DisplayName;

        public string OwnerSmtpAddress => Record.OwnerSmtpAddress ?? "";

        public MXStoreTypes StoreType => Record.StoreType;

        public MAPIExFolder GetDefaultFolder(MAPIExDefaultFolders nFolder)
        {
            FolderRecord folder = MailboxStore.FindDefaultFolder(Record, nFolder == MAPIExDefaultFolders.MAPIEX_DEF_FOLDER_MAILBOX ? MAPIExDefaultFolders.Inbox : nFolder);
            return folder == null ? null : new MAPIExFolder(folder, this);
        }

        public MAPIExFolder OpenFolder(string sFolderEntryId)
        {
            FolderRecord folder = MailboxStore.FindFolder(Record, sFolderEntryId);
            return folder == null ? null : new MAPIExFolder(folder, this);
        }

        public MAPIExMessage OpenMessage(string sMessageEntryId)
        {
            string sFile = MailboxStore.FindMessageFile(Record, sMessageEntryId);
            return sFile == null ? null : new MAPIExMessage(MailboxStore.ReadMessage(sFile), this);
        }

        public MAPIExMessage OpenMessageFromOnline(string sMessageEntryId)
        {
            return OpenMessage(sMessageEntryId);
        }

        /// <summary>1 when both IDs name the same object, else 0.</summary>
        public uint CompareEntryIDs(string sEntryId1, string sEntryId2)
        {
            return !string.IsNullOrEmpty(sEntryId1) && string.Equals(sEntryId1, sEntryId2, StringComparison.OrdinalIgnoreCase) ? 1U : 0U;
        }

        public void Detach()
        {
        }
    }
}
