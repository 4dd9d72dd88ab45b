/*
 * Holds fixed strings that name filing actions and filing details. The upper-case constants are
 * readable phrases, one for each way a filing or folder-link action can start: quick file, right
 * click, ribbon bar, browse and file, send and file, send only, and the link-folder commands. The
 * camel-case constants are short keys whose text equals the constant's own name. The class
 * declares only constants, so it has no state and needs no call order.
 */
namespace dalveMex
{
    public static class FilingDataDetails
    {
        /// <summary>
        /// The three quick-file strings all begin with QUICK_FILE_TRIGGERED's text and add a suffix
        /// for the custom-action and browse-dialog cases. A prefix test on it matches all three,
        /// but not RIGHT_CLICK_QUICKFILE.
        /// </summary>
        public const string QUICK_FILE_TRIGGERED = "Quick File Triggered";
        public const string QUICK_FILE_TRIGGERED_CUSTOM_ACTION = "Quick File Triggered - Custom Action";
        public const string QUICK_FILE_TRIGGERED_BROWSE_AND_FILE_SHOWN = "Quick File Triggered - Browse and File Dialog displayed";
        public const string RIGHT_CLICK_QUICKFILE = "Right Click Quick File Triggered";
        public const string RIGHT_CLICK_FILE_OPTIONS = "Right Click File Options Triggered";
        public const string RIGHT_CLICK_SUGGESTED_LOCATIONS = "Right Click and Suggested Locations Triggered";
        public const string RIGHT_CLICK_RECENT_LOCATIONS = "Right Click and Recent Locations Triggered";
        public const string RIBBONBAR_FILE_OPTIONS = "Ribbon Bar File Options Triggered";
        public const string RIBBONBAR_BROWSE_AND_FILE = "Ribbon Bar Browse And File Triggered";
        public const string BROWSE_AND_FILE = "Browse and File Triggered";
        public const string BROWSE_AND_FILE_CUSTOM_ACTION = "Browse and File Triggered - Custom Action";
        public const string RIGHT_CLICK_BROWSE_AND_FILE = "Right Click Browse And File";
        /// <summary>
        /// The four send-and-file strings cover each combination of FileTo being checked and a
        /// folder address being added, and each begins with SEND_AND_FILE's text.
        /// </summary>
        public const string SEND_AND_FILE = "Email Send and File Triggered";
        public const string SEND_AND_FILE_FOLDER_ADDRESS_ADDED = "Email Send and File Triggered - Folder Address added";
        public const string SEND_AND_FILE_FILE_TO_CHECKED = "Email Send and File Triggered - FileTo Checked";
        public const string SEND_AND_FILE_FILE_TO_CHECKED_FOLDER_ADDRESS_ADDED = "Email Send and File Triggered - FileTo Checked and Folder Address added";
        public const string SEND_ONLY = "Email Send Only Triggered";
        public const string LINKFOLDER_NEW = "Link New Folder Clicked";
        public const string LINKFOLDER_EDIT = "Edit Link Settings Clicked";
        public const string LINKFOLDER_UNLINK = "Unlink from weldaVo Clicked";
        public const string LINKFOLDER_SYNC = "Sync Folder Clicked";
        public const string LINKFOLDER_CONNECTED_TO_CEM = "WDW Connected to CEM";
        /// <summary>
        /// Seven of these keys equal the names of LocationsSelectedFrom members, so that member's
        /// ToString() gives the same text. emailFilingLocationAbsent and
        /// emailFilingLocationUsingBrowse have no member with the same name.
        /// </summary>
        public const string emailFilingSuggestionPresent = "emailFilingSuggestionPresent";
        public const string emailFilingSuggestionLove = "emailFilingSuggestionLove";
        public const string emailFilingSuggestionMatch = "emailFilingSuggestionMatch";
        public const string emailFilingLocationRecent = "emailFilingLocationRecent";
        public const string emailFilingLocationSearch = "emailFilingLocationSearch";
        public const string emailFilingLocationAbsent = "emailFilingLocationAbsent";
        public const string emailFilingLocationNew = "emailFilingLocationNew";
        public const string emailFilingLocationExistingWorkspace = "emailFilingLocationExistingWorkspace";
        public const string emailFilingLocationUsingBrowse = "emailFilingLocationUsingBrowse";
        public const string filingFolderBackend = "filingFolderBackend";
        public const string fileAsPrivate = "fileAsPrivate";
        public const string deleteAfterFiling = "deleteAfterFiling";
        public const string destinationChanged = "destinationChanged";
    }
}
