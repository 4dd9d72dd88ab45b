/*
 * A server user's profile. Only full_name and preferred_database have setters. id and user_id are
 * separate read-only strings.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>A user of the server.</summary>
    public interface IWUser
    {
        bool allow_logon { get; }
        string email { get; }
        string full_name { get; set; }
        string id { get; }
        bool is_external { get; }
        string preferred_database { get; set; }
        string user_id { get; }
    }
}
