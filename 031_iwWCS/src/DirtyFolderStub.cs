namespace iwWCS
{
    /// <summary>
    /// A dirty folder as the mail client's add-in reports it to the notification window (JSON):
    /// a mapped folder of the mailbox that got new messages and should be filed before the next
    /// mapped-folder run.
    /// </summary>
    public class DirtyFolderStub
    {
        public string ServerURL { get; set; }

        public string DatabaseName { get; set; }

        public string StoreEntryId { get; set; }

        public string FolderEntryId { get; set; }

        public string WorkFolderId { get; set; }

        public string FolderName { get; set; }

        public string MailboxOwner { get; set; }
    }
}
