namespace weldaVo.IWInterfaces
{
    /// <summary>Security of a document: its default security and access list.</summary>
    public interface IWDocumentSecurity
    {
        WSecurityType DefaultSecurity { get; }
        IWACL[] ACLs { get; }
    }
}
