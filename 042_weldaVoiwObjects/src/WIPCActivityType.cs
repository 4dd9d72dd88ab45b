/*
 * Members take ints from 0 in declared order (Open is 0). Json.NET writes enums as numbers by
 * default, so reordering or inserting members changes what a receiver reads.
 */
namespace weldaVo.iwObjects
{
    /// <summary>The activities the client's processes report to the agent.</summary>
    public enum WIPCActivityType
    {
        Open,
        ResumeMonitorRequest,
        SaveSyncRequest,
        WCC_WebClientService,
        AutoUpdating,
        UPDATECHECKED,
        UPDATEAVAILABLE,
        DOWNLOADINGUPDATE,
        UPDATEDOWNLOADED,
        INSTALLINGUPDATE,
        UPDATEINSTALLED,
        UNATTENDEDUPDATEINSTALLED,
        AddinEnable,
        ConfigDownload,
        SyncCheckin
    }
}
