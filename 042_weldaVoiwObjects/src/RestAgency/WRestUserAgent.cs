using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Users of the user's preferred library: the signed-in user, one user, the user search and the users whose matters can be shown.</summary>
    public class WRestUserAgent : WRestAgent, IWRestUserAgent
    {
        public WRestUserAgent(IWWeldaVoServer server)
            : base(server)
        {
        }

        public IWUser GetLoginUser() => GetUser("me", null);

        public IWUser GetUser(string userId) => GetUser(userId, null);

        public IWUser GetUser(string userId, string database)
        {
            return Get($"{LibraryUrl(database)}users/{Escape(userId)}")?["data"] is JObject data ? new WUser(data.ToString(Formatting.None)) : null;
        }

        /// <summary>Users matching the query (query: id, name or e-mail; email: the address).</summary>
        public IWUser[] LookupUsers(IWRestQuery query) => ToUsers(Get(LibraryUrl(null) + "users", query));

        public IWUser[] GetMyMattersUsers(string database, string userId) =>
            ToUsers(Get($"{LibraryUrl(database)}users/{Escape(string.IsNullOrEmpty(userId) ? Server.LoginUserID : userId)}/my-matters/users"));
    }
}
