namespace weldaVo.IWInterfaces
{
    /// <summary>REST calls that search custom attribute lookup tables.</summary>
    public interface IWRestSearchAgent
    {
        IWCustomAttribute[] SearchCustomProperty(WCustomAttributType type, IWRestQuery query);
        IWCustomAttribute[] SearchCustomProperty(string database, WCustomAttributType type, IWRestQuery query);
    }
}
