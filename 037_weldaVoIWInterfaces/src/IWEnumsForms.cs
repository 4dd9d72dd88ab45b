namespace weldaVo.IWInterfaces
{
    /// <summary>Kinds of picker and profile forms.</summary>
    public enum IWEnumFormType
    {
        AttachForm,
        BackupAttachForm,
        BackupForm,
        en_FormType_FilePicker,
        en_FormType_OfflinePicker,
        en_FormType_OfflineSaveAs,
        FormType_Browse,
        FormType_Open,
        FormType_Open_Offline,
        FormType_Save,
        FormType_Save_Offline,
        FormTypeBrowse,
        ifFTImanFolders,
        ifFTMyFiledEmail,
        ifFTNone,
        ifFTOpen,
        ifFTOpenOffline,
        ifFTSave,
        ifFTSaveOffline,
        ifFTUndefined,
        IWEFTUnknown,
        IWEnumFormSelectSaveLocnPortableType,
        IWEnumFormSelectSaveLocnType,
        IWEnumFormType_OfflineCheckIn,
        IWEnumFormType_OfflineOpenAs,
        IWEnumFormTypeOpen,
        IWEnumFormTypeOpenFileRetriCtx,
        IWEnumFormTypeOpenFV,
        IWEnumFormTypeSaveAs,
        IWEnumFormTypeSaveFileRetriCtx,
        iweOffline,
        iweScan,
        iwotOfflineFilePicker,
        iwotOfflineFolderBrowser,
        libOpenIDMDocFolderPicker,
        libOpenIDMDocFolderPickerOffline,
        libOpenIDMDocFolderSaveAsOffline,
        libOpenIDMFolderPicker,
        libOpenIDMFolderPickerOffline,
        NewSaveForm,
        OutlookForm,
        swFormConnectFileOpen,
    }

    /// <summary>Captions of the picker's navigation nodes and lists.</summary>
    public enum IWEnumCaptionID
    {
        CaptionCheckedOut,
        CaptionRecentClients,
        IW_CNM_MY_WORK,
        IWCaptID_Admin_Hierarchy,
        IWEnumCaptionIDRecentlyFiledEMails,
        iwenumCaptionYourRecentMatters,
        LBL_CLIENT,
        LBL_MYWORKSPACES,
        lblCheckouts,
        lblClients,
        lblDocuments,
        lblFolders,
        lblMatters,
        lblRecentEmails,
        lblWorkList,
        lid_My,
        lid_MyFavorites,
        lid_weldaVo_Document,
        lid_weldaVo_Matter,
        lid_weldaVo_RecentDoc,
        lid_weldaVo_RecentMatter,
    }

    /// <summary>Who opened a picker form.</summary>
    public enum OpenFormCallerType
    {
        Default,
        en_OUTLOOK,
        OM,
        OpenFormFromUI,
        OpenFormFromWorkSession,
        Outlook,
    }

    /// <summary>Kinds of objects a picker lets the user select.</summary>
    public enum IWEnumObjectSelectionType
    {
        ConvertToWsTypes,
        kDocument,
        kEmail,
        kEmpty,
        kFolder,
        kTab,
        kWorkSpace,
        ObjectSelectionAnyWorkspace,
        ObjectSelectionFolder,
        swOpenable,
    }

    /// <summary>Kinds of objects a browse dialog shows.</summary>
    public enum IWEnumBrowseObjectType
    {
        IW_DATASERVER_FOLDER,
        IW_SHORTCUTITEM,
        swCheckedoutMyWorkspaces,
        swFiledEMails,
        swMyFavoriteWorkspaces,
        swRecentEMails,
        swRecentWorkspaces,
    }

    /// <summary>Single or multiple selection in a picker.</summary>
    public enum IWEnumSelectionType
    {
    }

    /// <summary>Kinds of folders.</summary>
    public enum IWEnumFolderType
    {
        IW_FT_FOLDER,
    }

    /// <summary>Kinds of documents (regular, email, …).</summary>
    public enum IWEnumDocumentType
    {
        WS_DOCUMENT,
    }

    /// <summary>Kinds of virtual documents (online, offline).</summary>
    public enum IWEnumVirtualDocumentType
    {
    }
}
