/*
 * A read-only list of strings, read by index below Count or by enumeration.
 */
using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>A list of strings.</summary>
    public interface IWStrings : IEnumerable
    {
        int Count { get; }
        string ItemByIndex(int index);
    }
}
