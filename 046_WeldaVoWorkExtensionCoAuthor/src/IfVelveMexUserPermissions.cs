namespace WeldaVoWork.Extension.CoAuthor
{
    /// <summary>
    /// The sharing permissions a co-authoring session is given, filled from a document's security.
    /// </summary>
    public interface IfVelveMexUserPermissions
    {
        bool PublicPermission { set; }

        bool ViewPermission { set; }

        void Clear();

        void Add(string email, VelveMexAccessRight right);
    }
}
