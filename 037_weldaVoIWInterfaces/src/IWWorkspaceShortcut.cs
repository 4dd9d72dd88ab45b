namespace weldaVo.IWInterfaces
{
    /// <summary>A shortcut to a workspace.</summary>
    public interface IWWorkspaceShortcut : IWWorkspace, IWObjectShortcut
    {
        IWWorkspace Resolve();
        string TargetSubType { get; }
    }
}
