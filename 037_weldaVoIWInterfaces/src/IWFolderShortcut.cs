/*
 * A folder shortcut that is also a folder and resolves to an IWFolder.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>A shortcut to a folder.</summary>
    public interface IWFolderShortcut : IWFolder, IWObjectShortcut
    {
        IWFolder Resolve();
        string TargetFolder_Type { get; set; }
        string TargetSubType { get; set; }
    }
}
