/*
 * Holds a server user's fields, which are named as in the server's JSON so that Json.NET can fill
 * them by name. The string constructor populates a new instance and falls back to user_id when no
 * id came.
 */
using Newtonsoft.Json;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A user of the server, as users/{id} and users/me answer it.</summary>
    public class WUser : IWUser
    {
        public WUser()
        {
        }

        /// <summary>Reads a user from the server's user JSON.</summary>
        public WUser(string json)
        {
            JsonConvert.PopulateObject(json, this);
            // An answer that carries only user_id still gets an id: {"user_id":"ABC"} leaves id as
            // "ABC".
            if (string.IsNullOrEmpty(id))
            {
                id = user_id;
            }
        }

        /// <summary>
        /// PopulateObject sets only the properties present in the JSON, so an answer without
        /// allow_logon leaves logon allowed.
        /// </summary>
        public bool allow_logon { get; set; } = true;
        public string distinguished_name { get; set; }
        public string email { get; set; }
        public string full_name { get; set; }
        public string id { get; set; }
        public bool is_external { get; set; }
        public string location { get; set; }
        public string phone { get; set; }
        public string preferred_database { get; set; }
        public string share_jwt { get; set; }
        public string ssid { get; set; }
        public string sync_id { get; set; }
        public string user_domain { get; set; }
        public string user_id { get; set; }
        public long user_nos { get; set; }
    }
}
