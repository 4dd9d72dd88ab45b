namespace weldaVo.IWInterfaces
{
    /// <summary>Connection state of a server (online, offline, …).</summary>
    public enum IWEnumConnectionMode
    {
        CONNECTED,
        eOnline,
        homepage,
        ICM_CONNECTED,
        IW_C_dmsExtendedWorking,
        IW_CM_OFFLINE,
        IW_MODE_OFFLINE,
        iwcmDisconnected,
        IWEnumConnectionModeNotConnected,
        IWEnumConnectionModeOffline,
        IWEnumLoggedIn,
        iwOffline,
        NEW,
        Offline,
        Online,
        WConnected,
        WEnumCMOnline,
        WNotConnected,
        WOffline,
    }

    /// <summary>How a user signs in to a server.</summary>
    public enum IWEnumLoginType
    {
        IWLOGIN_TYPE_UNKNOWN,
        iwLoginTypeAuto,
        iwLoginTypeKerberos,
        iwLoginTypeNetwork,
        iwLoginTypeOAuth2,
        iwLoginTypeSaml,
        iwLoginTypeVirtual,
        WS_LoginNONE,
    }

    /// <summary>Last known reachability of a server.</summary>
    public enum IWEnumLastReachableStatus
    {
        IW_REACH_SERVER_LAST_ONLINE = 1,
        NotSet = 2,
        ServerUnreachable = 0,
    }

    /// <summary>States of an OLE link.</summary>
    public enum EnumOleLinkState
    {
        OK_NORMAL,
    }

    /// <summary>Business objects of the email filing service's repository.</summary>
    public enum EFS_BUSINESSOBJECT
    {
        EFS_BO_WMAILBOXSYNCBACKLOG,
        EFS_BO_WMAILBOXSYNCCATCHUP,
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
