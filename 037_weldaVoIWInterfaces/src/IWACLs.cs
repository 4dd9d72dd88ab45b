using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>The access control list of an object.</summary>
    public interface IWACLs : IEnumerable
    {
        int Count { get; }
        IWACL ItemByIndex(int index);
    }
}
