using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The security of a document (or folder, workspace): its default security and trustees.</summary>
    public class WDocumentSecurity : IWDocumentSecurity, IWSecurity
    {
        public WSecurityType DefaultSecurity { get; set; }
        public WSecurityType InheritedSecurity { get; set; }
        public IWACL[] ACLs { get; set; }
    }
}
