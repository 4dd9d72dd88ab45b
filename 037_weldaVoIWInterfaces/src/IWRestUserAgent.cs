namespace weldaVo.IWInterfaces
{
    /// <summary>REST calls on users.</summary>
    public interface IWRestUserAgent
    {
        IWUser GetLoginUser();
        IWUser[] GetMyMattersUsers(string database, string userId);
        IWUser[] LookupUsers(IWRestQuery query);
    }
}
