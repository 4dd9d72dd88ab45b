using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>A profile whose attributes can be enumerated as id-value entries.</summary>
    public interface IWEnumerableProfile : IWProfile, IEnumerable
    {
    }
}
