namespace iwWCS
{
    /// <summary>
    /// Values are explicit and start at 1. NO_FILER means no job is running and is set after each
    /// search key run. TimerIntervals gives intervals only to MAPPED_FOLDER, DIRTY_FOLDER,
    /// RECONCILIATION, SEARCH_KEY_INDEX_BUILDER and both REPROCESS types.
    /// </summary>
    public enum FILER_TYPE
    {
        NO_FILER = 1,         //No job in progress
        INBOX_FILER = 2,      //Store Fliter in progress
        MAPPED_FOLDER = 3,    //MapedFolder Job running
        MAILBOX_SYNC = 4,     // MailBox Sync Job running
        DIRTY_FOLDER = 5,     // Invoked whenver primary mailbox adds one of the dirty folders in his store
        OUTLOOK_LOGON = 6,    // Invoked when profile "MyServerProfile" logs on
        OUTLOOK_SHUTDOWN = 7, // Invoked when profile "MyServerProfile" logs off
        RECONCILIATION = 8,
        SEARCH_KEY_INDEX_BUILDER = 9,
        REPROCESS_MAPPEDFOLDER = 10,
        REPROCESS_DIRTYFOLDER = 11
    }

    public enum ErrorReasons
    {
        /// <summary>
        /// 0 is the default value of an unassigned field of this type.
        /// </summary>
        Unknown = 0,
        InsufficientRights = 1,
        FolderNotFound = 2
    }
}
