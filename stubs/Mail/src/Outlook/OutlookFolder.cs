// Stand-in for the mail client's folder object, over one folder directory of the file-backed mailbox.
using System.IO;
using Interop.MIVONOR;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// A folder of the mailbox. Renaming rewrites its folder.json; Delete removes it with its
    /// content, as a MAPI DeleteFolder does.
    /// </summary>
    internal class OutlookFolder : Folder
    {
        private FolderRecord m_record;

        internal OutlookFolder(FolderRecord record)
        {
            m_record = record;
        }

        public string Name
        {
            get { return (m_record = MailboxStore.Refresh(m_record)).Name; }
            set
            {
                lock (MailboxStore.Sync)
                {
                    m_record = MailboxStore.Refresh(m_record);
                    m_record.Name = value;
                    MailboxStore.WriteFolder(m_record);
                }
            }
        }

        public string EntryID => m_record.EntryId;

        public Folders Folders => new OutlookFolders(m_record.Dir);

        public void Delete()
        {
            lock (MailboxStore.Sync)
            {
                Directory.Delete(m_record.Dir, true);
            }
        }
    }
}
