using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>The attributes and values of a folder search.</summary>
    public interface IWFolderSearchParameters : IEnumerable
    {
    }
}
