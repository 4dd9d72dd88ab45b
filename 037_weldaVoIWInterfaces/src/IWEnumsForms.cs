namespace weldaVo.IWInterfaces
{
    /// <summary>Kinds of picker and profile forms.</summary>
    public enum IWEnumFormType
    {
        AttachForm,
        BackupAttachForm,
        BackupForm,
        FormType_Browse,
        FormType_Open,
        FormType_Open_Offline,
        FormType_Save,
        FormType_Save_Offline,
        ifFTMyFiledEmail,
        ifFTNone,
        ifFTUndefined,
        IWEFTUnknown,
        IWEnumFormTypeOpenFileRetriCtx,
        IWEnumFormTypeOpenFV,
        IWEnumFormTypeSaveFileRetriCtx,
        libOpenIDMFolderPickerOffline,
        NewSaveForm,
        OutlookForm,
        swFormConnectFileOpen,
    }

    /// <summary>Captions of the picker's navigation nodes and lists; 5, 6, 9 and 10 are the ids the picker casts.</summary>
    public enum IWEnumCaptionID
    {
        IW_CNM_MY_WORK = 0,
        IWCaptID_Admin_Hierarchy = 1,
        lblCheckouts = 2,
        lblClients = 3,
        lblRecentEmails = 4,
        lblMatters = 5,
        lblFolders = 6,
        lid_weldaVo_Document = 7,
        lid_weldaVo_Matter = 8,
        lblDocuments = 9,
        lblWorkList = 10,
    }

    /// <summary>Who opened a picker form.</summary>
    public enum OpenFormCallerType
    {
        Default = 0,
        OpenFormFromUI = 1,
        OpenFormFromWorkSession = 2,
        Outlook = 3,
    }

    /// <summary>Kinds of objects a picker lets the user select.</summary>
        [System.Flags]
    public enum IWEnumObjectSelectionType
    {
        kEmpty = 0,
        kWorkSpace = 1,
        kFolder = 2,
        ConvertToWsTypes = 3,
        kDocument = 4,
        kEmail = 8,
        kTab = 16,
        swOpenable = 32,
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
