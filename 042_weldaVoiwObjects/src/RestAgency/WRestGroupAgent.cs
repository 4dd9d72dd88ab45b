using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Groups: the members of a group of the user's preferred library.</summary>
    public class WRestGroupAgent : WRestAgent, IWRestGroupAgent
    {
        public WRestGroupAgent(IWWeldaVoServer server)
            : base(server)
        {
        }

        public IWUser[] GetGroupMembers(string groupId, IWRestQuery query) =>
            ToUsers(Get($"{LibraryUrl(null)}groups/{Escape(groupId)}/members", query));
    }
}
