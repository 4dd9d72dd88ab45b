// Stand-in for the MAPI wrapper library's enumeration of a store's standard folders.
namespace Interop.MIVONOR
{
    /// <summary>
    /// The standard folders GetDefaultFolder opens. MAPIEX_DEF_FOLDER_MAILBOX is a mail folder
    /// directly under the top of the information store (the file-backed store answers with the
    /// Inbox), so its parent's parent is the store root.
    /// </summary>
    public enum MAPIExDefaultFolders
    {
        NonDefaultFolder = 0,
        DeletedItems = 1,
        Outbox = 2,
        SentMail = 3,
        Inbox = 4,
        Calendar = 5,
        Contacts = 6,
        Journal = 7,
        Notes = 8,
        Tasks = 9,
        Drafts = 10,
        MAPIEX_DEF_FOLDER_MAILBOX = 11
    }
}
