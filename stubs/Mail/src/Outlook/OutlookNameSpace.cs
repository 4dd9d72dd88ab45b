// Stand-in for the mail client's namespace, over the file-backed mailbox.
using System;
using System.Linq;
using Interop.MIVONOR;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The mailbox's stores as the mail client sees them.</summary>
    internal class OutlookNameSpace : NameSpace
    {
        /// <summary>Throws when no folder has that entry ID.</summary>
        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null)
        {
            string sStoreId = EntryIDStore as string;
            foreach (StoreRecord store in MailboxStore.LoadStores().Where(s => string.IsNullOrEmpty(sStoreId) || string.Equals(s.EntryId, sStoreId, StringComparison.OrdinalIgnoreCase)))
            {
                FolderRecord folder = MailboxStore.FindFolder(store, EntryIDFolder);
                if (folder != null)
                {
                    return new OutlookFolder(folder);
                }
            }
            throw new ArgumentException("No folder has the entry ID " + EntryIDFolder + ".");
        }
    }
}
