namespace weldaVo.IWInterfaces
{
    /// <summary>The columns of the picker's result grid, per kind of object.</summary>
    public interface IWGridViewFields
    {
        IWGridViewField[] FolderList { get; set; }
        IWGridViewField[] DocumentList { get; set; }
        IWGridViewField[] EMailList { get; set; }
        IWGridViewField[] Custom1List { get; set; }
        IWGridViewField[] WorkspaceList { get; set; }
        IWGridViewField[] Workspace_ShortcutList { get; set; }
        IWGridViewField[] Document_ShortcutList { get; set; }
    }
}
