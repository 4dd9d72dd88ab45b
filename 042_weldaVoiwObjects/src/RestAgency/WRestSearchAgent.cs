using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The custom lookup tables (custom1 … custom30) by attribute type; parent_alias narrows custom2 and custom30.</summary>
    public class WRestSearchAgent : WRestAgent, IWRestSearchAgent
    {
        public WRestSearchAgent(IWWeldaVoServer server)
            : base(server)
        {
        }

        public IWCustomAttribute[] SearchCustomProperty(WCustomAttributType type, IWRestQuery query) => SearchCustomProperty(null, type, query);

        public IWCustomAttribute[] SearchCustomProperty(string database, WCustomAttributType type, IWRestQuery query) =>
            WRestMiscAgent.Customs(Get($"{LibraryUrl(database)}customs/custom{(int)type}/search", query));
    }
}
