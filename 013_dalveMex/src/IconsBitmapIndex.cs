namespace dalveMex
{
    /// <summary>
    /// Members are indexes into an image strip; TYPE_INVALID is -1 and the gear is 0, so inserting
    /// or reordering shifts every later icon.
    /// </summary>
    public enum IconsBitmapIndex
    {
        TYPE_INVALID = -1,
        MY_IDB_GEAR,                // The gear bitmap
        MY_IDB_SORTING_DOWN,
        MY_IDB_SORTING_UP,
        My_IDB_SUGGESTED_LOCATIONS,
        MY_IDB_MATTER_WORKLIST,
        MY_IDB_WORKSPACE,           // Workspace
        MY_IDB_FOLDER,              // Standard folder
        MY_IDB_FOLDER_NI,           // No Inheritance folder
        MY_IDB_SHORTCUT_FOLDER,     // Standard folder with shortcut
        MY_IDB_SEARCH_FOLDER,       // Search folder
        MY_IDB_SEARCH_FOLDER_NI,    // No Inheritance search folder
        MY_IDB_SHORTCUT_SEARCH_FOLDER,  // Search folder with shortcut
        MY_IDB_LINKSITE_FOLDERSHORTCUT, // LinkSite folder shortcut
        MY_IDB_TAB,                 // Tab
        MY_IDB_TAB_NI,              // No Inheritance tab
        MY_IDB_ADD_SELECTED_LOCATION,
        MY_IDB_PRIMARY_LOCATION,
        MY_IDB_BLUE_CROSS,
        MY_IDB_BLUE_TRASH,
        MY_IDB_LOCATION,
        MY_IDB_BROWSED_LOCATION
    }
}
