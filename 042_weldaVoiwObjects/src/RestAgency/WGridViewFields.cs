using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The picker grid's columns a user saved on the server, per kind of object.</summary>
    public class WGridViewFields : IWGridViewFields
    {
        public IWGridViewField[] FolderList { get; set; }
        public IWGridViewField[] DocumentList { get; set; }
        public IWGridViewField[] EMailList { get; set; }
        public IWGridViewField[] Custom1List { get; set; }
        public IWGridViewField[] WorkspaceList { get; set; }
        public IWGridViewField[] Workspace_ShortcutList { get; set; }
        public IWGridViewField[] Document_ShortcutList { get; set; }
    }
}
