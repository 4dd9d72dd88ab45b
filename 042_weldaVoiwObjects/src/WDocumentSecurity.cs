using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The security of a document: its default security and trustees.</summary>
    public class WDocumentSecurity : IWDocumentSecurity
    {
        public WSecurityType DefaultSecurity { get; set; }
        public IWACL[] ACLs { get; set; }
    }
}
