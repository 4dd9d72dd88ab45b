namespace weldaVo.IWInterfaces
{
    /// <summary>REST calls on user settings.</summary>
    public interface IWRestSettingAgent
    {
        IWGridViewFields GetGridColumnHeaders(string userId);
        bool GetMailboxSyncSetting();
    }
}
