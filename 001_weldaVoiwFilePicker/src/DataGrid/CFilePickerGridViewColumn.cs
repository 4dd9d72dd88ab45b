using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.DataGrid
{
    /// <summary>
    /// This class represents all the columns across all types of gadgets. gets exchanged between client and server.
    /// </summary>
    public abstract class CFilePickerGridViewColumn : IWGridViewFields
    {
        /// <summary>
        /// One field list per container kind. A null list makes UpdateColumnsList keep that
        /// container's default layout.
        /// </summary>
        public IWGridViewField[] FolderList { get; set; }
        public IWGridViewField[] DocumentList { get; set; }
        public IWGridViewField[] EMailList { get; set; }
        public IWGridViewField[] Custom1List { get; set; }
        public IWGridViewField[] WorkspaceList { get; set; }
        public IWGridViewField[] Workspace_ShortcutList { get; set; }
        public IWGridViewField[] Document_ShortcutList { get; set; }




        protected CFilePickerGridViewColumn()
        {
        }
    }
}
