using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>One trustee of a document's security: a user or group and its access level.</summary>
    public class WACL : IWACL
    {
        public WSAccessRights access { get; set; }
        public string access_level { get; set; }
        public bool allow_logon { get; set; }
        public string id { get; set; }
        public bool is_external { get; set; }
        public bool is_group_enabled { get; set; }
        public string name { get; set; }
        /// <summary>"user" or "group".</summary>
        public string type { get; set; }
    }
}
