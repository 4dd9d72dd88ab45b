namespace weldaVo.IWInterfaces
{
    /// <summary>Kinds of objects in the document store (database, workspace, folder, document, shortcut, …). The values of
    /// workspace, folder, document, email, client, workspace shortcut and category are the DataGridWSTypesRef numbers.</summary>
    public enum WSTypes
    {
        WST_UNKNOWN = 0,
        WST_WORKSPACE = 1,
        WST_FOLDER = 2,
        AnyFolder = 3,
        WSTypes_Document = 4,
        Cabinet = 5,
        CustomFolder = 6,
        IW_CTYPE_RECENT = 7,
        WST_Email = 8,
        NotTypedByUser = 9,
        OLD_WORKSPACE_OBJECT = 10,
        Shared = 11,
        WAllWorkspaces = 12,
        wiSPACE = 13,
        WS_DATABASE = 14,
        WS_MYDOCUMENT = 15,
        WST_TAB = 16,
        WS_NRTFOLDER = 17,
        WS_RECENTLOGIN = 18,
        WS_TYPE_PRIVATE_FOLDER = 19,
        WS_USERFOLDER = 20,
        wsNativeAndFileFolders = 21,
        WSPERSONALFOLDER = 22,
        WSPUBLICFOLDER = 23,
        WSRMCLASS = 24,
        WST_WELDAVOSHARE_FOLDER = 25,
        wsWSShortcut = 26,
        WST_FOLDER_SHORTCUT = 32,
        WSTypes_DocumentShortcut = 64,
        WST_DOCUMENTSEARCH_FOLDER = 128,
        WST_Client = 256,
        WST_WORKSPACE_SHORTCUT = 512,
        kWSCATEGORY = 1024,
    }

    /// <summary>Access rights a user holds on an object.</summary>
    public enum WSAccessRights
    {
        no_access = 0,
        read = 1,
        read_write = 2,
        full_access = 3,
    }

    /// <summary>Default security of an object.</summary>
    public enum WSecurityType
    {
        kWSecurityTypeInherit = 0,
        kWSecurityTypePrivate = 1,
        kWSecurityTypePublic = 2,
        kWSecurityTypeView = 3,
    }

    /// <summary>How an email folder files its messages.</summary>
    public enum WSFilingTypes
    {
        Unknown = 0,
        ReceivedItem = 1,
        SentItem = 2,
        ST_FILING_BG = 3,
    }

    /// <summary>Kinds of recent documents the server lists.</summary>
        [System.Flags]
    public enum WSRecentDocumentTypes
    {
        wsRecentDocumentTypeEdited = 1,
        wsRecentDocumentTypeViewed = 2,
        wsRecentDocumentTypeDownloaded = 4,
        wsRecentDocumentTypeEmailed = 8,
        wsRecentDocumentTypeVersioned = 16,
        wsRecentDocumentTypepPrinted = 32,
        wsRecentDocumentTypeCopy = 64,
    }

    /// <summary>Custom profile attributes (custom1 … custom30) and their descriptions.</summary>
    public enum WCustomAttributType
    {
        WD_CUSTOM1 = 1,
        WD_CUSTOM2 = 2,
        WD_CUSTOM3 = 3,
        WD_CUSTOM4 = 4,
        WD_CUSTOM5 = 5,
        WD_CUSTOM6 = 6,
        WD_CUSTOM7 = 7,
        WD_CUSTOM8 = 8,
        WD_CUSTOM9 = 9,
        WD_CUSTOM10 = 10,
        WD_CUSTOM11 = 11,
        WD_CUSTOM12 = 12,
        WD_CUSTOM29 = 29,
        WD_CUSTOM30 = 30,
    }
}
