using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>The configuration files listed by the server.</summary>
    public interface IWConfigFileInfos : IEnumerable
    {
        int Count { get; }
        void AddItem(IWConfigFileInfo fileInfo);
        IWConfigFileInfos FilterByCategory(ConfigFileCategory category);
    }
}
