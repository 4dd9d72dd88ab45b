/*
 * Holds fixed strings and one number: relative folder paths for temporary files, a watch folder,
 * configuration and browser cache; per-user registry subkey paths; property and key names used in
 * filing data; a subject length limit; and retry property names. Every member is static readonly
 * rather than const, so its value is read at runtime and is not copied into calling assemblies
 * when they compile.
 */
namespace dalveMex
{
    public static class CONSTANTS
    {
        /// <summary>
        /// Each folder path starts and ends with a backslash and has no drive or root, so it must
        /// be joined to a base directory, and a file name can be appended to it directly.
        /// </summary>
        public static readonly string LOCAL_EMMTEMP = @"\weldaVo\Work\EMM\tempfiles\";
        public static readonly string LOCAL_WATCHFOLDER = @"\weldaVo\Work\EMM\WatchFolder\";
        public static readonly string EMM_CONFIG_DIR = @"\weldaVo\Work\Configs\";
        /// <summary>
        /// EMM_JSON equals EMM_CONFIG_DIR followed by EMM_JSON2, so changing either of those means
        /// changing this value as well.
        /// </summary>
        public static readonly string EMM_JSON = @"\weldaVo\Work\Configs\imEMM.config";
        public static readonly string EMM_JSON2 = @"imEMM.config";
        public static readonly string BROWSER_CACHE = @"\weldaVo\Work\EMM\BrowserCache\";

        /// <summary>
        /// These registry subkey paths name no hive. Registry names ignore case, so SOFTWARE and
        /// Software address the same key.
        /// </summary>
        public static readonly string UI_CACHE_PATH = @"Software\weldaVo\Work\10.0\EMM\Cache\UI";
        public static readonly string SEND_AND_FILE = @"Software\weldaVo\Work\10.0\EMM\SendAndFile";
        public static readonly string CU_EMM_CONFIG = @"SOFTWARE\weldaVo\Work\10.0\EMM\Config";


        public static readonly string TaskPaneTitle = "weldaVo Work";
        public static readonly string Moniker = "Moniker";
        public static readonly string FolderPath = "FolderPath";
        public static readonly string LocalFileFullName = "weldaVo.Local.FileFullName";
        public static readonly string ApplicationName = "ApplicationName";
        public static readonly string DestinationObject = "DestinationObject";
        public static readonly string OriginalDocument = "weldaVo.OriginalDocument";

        public static readonly string WorkspaceName = "WorkspaceName";
        public static readonly string WorkspaceID = "WorkspaceID";
        public static readonly string FolderName = "FolderName";
        public static readonly string Database = "Database";
        public static readonly string Client = "Client";
        public static readonly string Matter = "Matter";
        public static readonly string ConversationThread = "ConversationThread";
        /// <summary>
        /// The next three names differ from their values: ParentFolderID holds FolderEntryID,
        /// StoreID holds StoreEntryID and Server holds ServerName, so search by value when tracing
        /// where they are read or written.
        /// </summary>
        public static readonly string ParentFolderID = "FolderEntryID";
        public static readonly string StoreID = "StoreEntryID";
        public static readonly string Server = "ServerName";

        public static readonly string FilingOptions = "FilingOptions";
        public static readonly string Destinations = "Destinations";
        public static readonly string EMail = "EMail";
        public static readonly string SearchKey = "SearchKey";
        public static readonly string Description = "Description";
        public static readonly string EMails = "EMails";
        public static readonly string Monikers = "Monikers";
        public static readonly string RequestID = "RequestID";

        public static readonly string Subject = "Subject";
        public static readonly string CreateTime = "CreateTime";
        public static readonly string SentItem = "SentItem";
        public static readonly string FromAddress = "FromAddress";
        public static readonly string RetryCount = "RetryCount";
        public static readonly string FolderInfo_SID = "FolderInfo_SID";

        public static readonly string RequestTime = "RequestTime";
        public static readonly string SELECTED_FROM = "SelectedFrom";
        /// <summary>
        /// Because this limit is readonly rather than const, it cannot be used where a compile-time
        /// constant is required, such as a case label or an attribute argument.
        /// </summary>
        public static readonly int MAX_SUBJECT_LENGTH = 254;

        public static readonly string sRetryFilingProperty = "RetryFiling";
        public static readonly string sRetryFilingMappedFolderProperty = "RetryFilingMappedFolder";
    }
}
