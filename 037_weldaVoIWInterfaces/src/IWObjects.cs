/*
 * A countable, enumerable list of store objects. It offers access by index, adding one item,
 * appending every item of another list, and clearing.
 */
using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>A list of objects.</summary>
    public interface IWObjects : IEnumerable
    {
        int Count { get; }
        IWObject Item(int index);
        void AddItem(IWObject item);
        void AppendWObjects(IWObjects items);
        void Clear();
    }
}
