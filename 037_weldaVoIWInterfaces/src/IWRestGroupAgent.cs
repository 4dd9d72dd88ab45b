namespace weldaVo.IWInterfaces
{
    /// <summary>REST calls on groups.</summary>
    public interface IWRestGroupAgent
    {
        IWUser[] GetGroupMembers(string groupId, IWRestQuery query);
    }
}
