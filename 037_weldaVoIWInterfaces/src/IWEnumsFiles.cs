/*
 * Enums used throughout document handling. They cover the kinds of open file, attempted and
 * allowed file operations, lock options on check-out, save dispositions, callback status,
 * backstage filters and actions, print page ranges, and kinds of history entry.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>Kinds of files an application holds open (server document, drive, offline, new, …).</summary>
    public enum EnumFileType
    {
        /// <summary>
        /// Unknown is 0, so it is the value an unset EnumFileType field holds.
        /// </summary>
        Unknown = 0,
        CACHED_NON_WELDAVO_DOC = 1,
        Drive = 2,
        efilChecked = 3,
        efilCheckedOut = 4,
        enReferencedFile = 5,
        enWebFile = 6,
        File = 7,
        FILEMAIN_LWORK = 8,
        FILEMAIN_SWORK = 9,
        Image = 10,
        IW_FILE_TYPE_ISHEET_FILE_ATTACHED_TO_WS = 11,
        IW_FILE_TYPE_ISHEET_FILE_ATTACHED_TO_WS_EXT = 12,
        NgcFile = 13,
        NotInManagedLocation = 14,
        Offline = 15,
        Online = 16,
        OUTLOOK = 17,
        registeredMSOFile = 18,
        scannedMSOFile = 19,
        SharePointCoauthoredDocument = 20,
        SingleUserFile = 21,
        SmartDocument = 22,
        Temporary = 23,
        Unsupported = 24,
        WD_FILE_OTHERS = 25,
        WD_FILE_WELDAVO = 26,
        WebDocument = 27,
    }

    /// <summary>File operations an application attempts on a document.</summary>
    public enum IWEnumAttemptFileOperation
    {
        /// <summary>
        /// IW_ATTEMPT_OPERATION_NONE is 0 and is therefore the default. Every member has an
        /// explicit value, so reordering lines does not change any stored value.
        /// </summary>
        IW_ATTEMPT_OPERATION_NONE = 0,
        CompareAndMergeMailedFile = 1,
        FileReadOnlyAttribute = 2,
        GetWDocumentFromPath = 3,
        IW_ATTEMPT_EDIT = 4,
        IW_ATTEMPT_FILE_INSERTFILE = 5,
        IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_COMPARE = 6,
        IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_MERGECURRENT = 7,
        IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_MERGENEW = 8,
        IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_MERGEORIGINAL = 9,
        IW_ATTEMPT_FILE_INSERTHYPERLINK = 10,
        IW_ATTEMPT_FILE_INSERTLINK_COMPAREMERGE_MERGECURRENT = 11,
        IW_ATTEMPT_FILE_INSERTLINK_COMPAREMERGE_MERGEORIGINAL = 12,
        IW_ATTEMPT_FILE_INSERTPICTURE_ASLINK = 13,
        IW_ATTEMPT_FILE_INSERTPICTURE_ASNORMAL = 14,
        IW_ATTEMPT_FILE_INSERTPICTURE_ASVECTOR = 15,
        IW_ATTEMPT_FILE_OPEN_NULLFORMAT = 16,
        IW_ATTEMPT_FILE_OPEN_PROTECTEDMODE = 17,
        IW_ATTEMPT_NATIVEFILEOPEN = 18,
        IW_ATTEMPT_NEW = 19,
        IW_ATTEMPT_OPEN = 20,
        IW_ATTEMPT_READONLY = 21,
        IW_mOpenIWindow = 22,
        IW_OF_CHANGE_APPLICATION = 23,
        kActionOpen = 24,
        kActionOpenForSave = 25,
        ListAction = 26,
        NUMMCMAX_ATTEMPT_FILE_OPERATION = 27,
        Share_File = 28,
        Shell_File = 29,
        WAddinCombineDocumentAttemptOp = 30,
        WAddinCompareDocumentsAttemptOp = 31,
        WAddinCompareMergeDocuments = 32,
        WAddinInsertAsAppendixAttemptOp = 33,
        WAddinInsertAsFigureAttemptOp = 34,
        WAddinInsertAsImageAttemptOp = 35,
        WAddinInsertAsLinkAttemptOp = 36,
        WAddinInsertAsWordAttachmentAttemptOp = 37,
        WAddinInsertDocumentInCurrentFolder = 38,
        WAddinNotifyFileDecrypting = 39,
        WAddinNotifyFileEncrypting = 40,
        WAddinNotifyForProperties = 41,
        WAddinOpenDocumentAttemptOp = 42,
        WAddinReplaceStationery = 43,
    }

    /// <summary>Operations the rights on a document may allow.</summary>
    public enum IWEnumFileOperation
    {
        /// <summary>
        /// No values are given, so members are numbered in order: Close is 0, FILEOP_EDIT is 1 and
        /// iwFileOpertionAddSnapshot is 2. Inserting a member above another renumbers it.
        /// </summary>
        Close,
        FILEOP_EDIT,
        iwFileOpertionAddSnapshot,
    }

    /// <summary>How a file is locked when it is checked out.</summary>
    public enum IWEnumFileLockOption
    {
        /// <summary>
        /// Implicit numbering makes iwFileLockOption_DoNotDoAnything 0, and so the default, with
        /// WS_FileLock_KeepCheckedOut at 3.
        /// </summary>
        iwFileLockOption_DoNotDoAnything,
        iwFileUnlock,
        WNoCheckout,
        WS_FileLock_KeepCheckedOut,
    }

    /// <summary>What a save does with the document on the server.</summary>
    public enum IWEnumSaveDisposition
    {
        /// <summary>
        /// Numbered in order from eDSSaveAsWhereSaved at 0 to WS_SaveDisposition_NewDraft at 13. An
        /// unset disposition therefore reads as eDSSaveAsWhereSaved.
        /// </summary>
        eDSSaveAsWhereSaved,
        IW_SAVE_DISP_INVOKING_APP,
        IW_SAVE_DISP_NONE,
        iwCancel,
        iwDiscardCheckout,
        iwOverwrite,
        iwSaveAsCheckin,
        iwSaveAsNewVersion,
        iwSaveAsNewVersionWithCheckin,
        iwSaveWithFilename,
        iwSaveWithoutCheckingIn,
        WNeutralSave,
        WS_SaveDisposition_NewDoc,
        WS_SaveDisposition_NewDraft,
    }

    /// <summary>Status a document callback reports to the add-in.</summary>
    public enum IWEnumCallbackStatusType
    {
        /// <summary>
        /// Continue is 0, so an unset callback status means continue, not cancel.
        /// </summary>
        Continue = 0,
        Cancel = 1,
    }

    /// <summary>Filters of the Office backstage views.</summary>
    public enum IWEnumBackStageViewFilter
    {
        /// <summary>
        /// IWEnumBackStageViewFilter_None is 0 and is the default filter.
        /// </summary>
        IWEnumBackStageViewFilter_None = 0,
        ENUM_OPEN_VF_FAVORITES = 1,
        ENUM_VF_DOCUMENT_FOLDER = 2,
        ENUM_VF_RECENT_DOCUMENTS_ALL = 3,
        ENUM_VF_RECENT_DOCUMENTS_LIMITED = 4,
        ENUM_VF_RECENT_DOCUMENTS_LOCAL = 5,
        ENUM_VF_RECENT_MATTERS_ALL = 6,
        ENUM_VF_RECENT_MATTERS_LIMITED = 7,
        ENUM_VF_RECENT_MATTERS_LOCAL = 8,
        imBackStageOpenFilterLimit = 9,
        IWEnumBackStageViewFilter_Cache = 10,
        IWEnumBackStageViewFilter_Clients = 11,
        IWEnumBackStageViewFilter_DisconnectedServer = 12,
        IWEnumBackStageViewFilter_Recents = 13,
        IWEnumBackStageViewFilter_SaveDisconnectedServer = 14,
    }

    /// <summary>Actions a backstage view item runs.</summary>
    public enum IWEnumBackstageViewActions
    {
        /// <summary>
        /// Implicit numbering makes IW_BSVA_COMMAND 0 and IW_BSVA_UNDEFINED 1, so the default value
        /// of this enum is IW_BSVA_COMMAND, not IW_BSVA_UNDEFINED.
        /// </summary>
        IW_BSVA_COMMAND,
        IW_BSVA_UNDEFINED,
        IW_BSVA_WAPPLICATION,
    }

    /// <summary>Page ranges recorded by the print audit.</summary>
    public enum IWEnumAuditPrintPageType
    {
        /// <summary>
        /// PNone is 0, so an unset page type records no range rather than all pages.
        /// </summary>
        PNone = 0,
        AllPages = 1,
    }

    /// <summary>Kinds of document history (audit trail) entries.</summary>
    public enum IWDocumentHistoryType
    {
        /// <summary>
        /// Implicit numbering runs from DocumentActivity_Export at 0 to WS_HIST_CHECKPIN at 8.
        /// Adding a member in the middle shifts every later value.
        /// </summary>
        DocumentActivity_Export,
        eHistActivityClose,
        eHistActivityPrint,
        iwHistoryEdit,
        iwHistoryModify,
        iwHistoryNew,
        iwHistoryView,
        WS_HIST_CHECKIN,
        WS_HIST_CHECKPIN,
    }
}
