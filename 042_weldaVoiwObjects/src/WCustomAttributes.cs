using System.Collections;
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Entries of a custom lookup table, as a search or the recent list answers them.</summary>
    public class WCustomAttributes : IWCustomAttributes, IEnumerable
    {
        private readonly List<IWCustomAttribute> _items = new List<IWCustomAttribute>();

        public void AddItem(IWCustomAttribute item) => _items.Add(item);

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
