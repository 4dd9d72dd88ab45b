namespace weldaVo.IWInterfaces
{
    /// <summary>Connection state of a server (online, offline, …).</summary>
    public enum IWEnumConnectionMode
    {
        iwOffline = 0,
        eOnline = 1,
        IW_C_dmsExtendedWorking = 2,
    }

    /// <summary>How a user signs in to a server.</summary>
    public enum IWEnumLoginType
    {
        IWLOGIN_TYPE_UNKNOWN = 0,
        iwLoginTypeAuto = 1,
        iwLoginTypeKerberos = 2,
        iwLoginTypeNetwork = 3,
        iwLoginTypeOAuth2 = 4,
        iwLoginTypeSaml = 5,
        iwLoginTypeVirtual = 6,
    }

    /// <summary>Last known reachability of a server.</summary>
    public enum IWEnumLastReachableStatus
    {
        ServerUnreachable = 0,
        IW_REACH_SERVER_LAST_ONLINE = 1,
        NotSet = 2,
    }

    /// <summary>States of an OLE link.</summary>
    public enum EnumOleLinkState
    {
        OK_NORMAL,
    }

    /// <summary>Business objects of the email filing service's repository.</summary>
    public enum EFS_BUSINESSOBJECT
    {
        EFS_BUSINESSOBJECT_MAILBOX_SYNC_BACKLOG,
        EFS_BUSINESSOBJECT_MAILBOX_SYNC_CATCHUP,
    }

    /// <summary>Features whose checkpoints are reported.</summary>
    public enum EnumCheckpointEnabledFeature
    {
        cef_Email,
        ecefAddinAttached,
        IW_AI_FEATURE_OFFICE_ADDIN,
        IW_PRODUCTIVITY_FEATURE_WELDAVO_RIBBON,
        PROD_CHECKPOINT_FEATURE_OPEN_EXCEL_ADDIN,
        weldaVoPluginFinishLoaded,
    }
}
