namespace weldaVo.IWInterfaces
{
    /// <summary>Security of an object: default, inherited and access list.</summary>
    public interface IWSecurity
    {
        WSecurityType DefaultSecurity { get; }
        WSecurityType InheritedSecurity { get; }
        IWACL[] ACLs { get; }
    }
}
