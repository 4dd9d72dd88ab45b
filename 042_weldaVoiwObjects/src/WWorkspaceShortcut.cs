using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A shortcut to a workspace, with the target's database, id and type.</summary>
    public class WWorkspaceShortcut : WWorkspace, IWWorkspaceShortcut
    {
        public WWorkspaceShortcut()
        {
            WSType = WSTypes.WST_WORKSPACE_SHORTCUT;
        }

        /// <summary>The target workspace as far as the shortcut knows it.</summary>
        public IWWorkspace Resolve() => new WWorkspace { ID = TargetID, Database = TargetDatabase, ServerName = ServerName };

        public string TargetSubType { get; set; }
        public string TargetDatabase { get; set; }
        public string TargetID { get; set; }
        public WSTypes TargetWStype { get; set; }
    }
}
