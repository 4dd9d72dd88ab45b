/*
 * Holds the data of the signed-in user's record. The property names are the JSON keys as they
 * stand, lower case with underscores, so they must not be renamed.
 */
namespace weldaVo.iwObjects
{
    /// <summary>The "data" of a users/me answer.</summary>
    public class UserResData
    {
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
        /// <summary>
        /// user_nos is a long, so values beyond the int range still fit.
        /// </summary>
        public long user_nos { get; set; }
    }
}
