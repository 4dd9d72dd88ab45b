using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>The attributes and values of a workspace search.</summary>
    public interface IWWorkspaceSearchParameters : IEnumerable
    {
    }
}
