namespace weldaVo.IWInterfaces
{
    /// <summary>One entry of an access control list: a user or group and its access.</summary>
    public interface IWACL
    {
        WSAccessRights access { get; }
        string access_level { get; }
        bool allow_logon { get; }
        string id { get; }
        bool is_external { get; }
        bool is_group_enabled { get; }
        string name { get; }
        string type { get; }
    }
}
