/*
 * Declares user lookups: the logged-in user, one user by id with or without a database, users
 * matching a query, and users tied to a database and user id.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>REST calls on users.</summary>
    public interface IWRestUserAgent
    {
        IWUser GetLoginUser();
        IWUser[] GetMyMattersUsers(string database, string userId);
        IWUser GetUser(string userId);
        IWUser GetUser(string userId, string database);
        IWUser[] LookupUsers(IWRestQuery query);
    }
}
