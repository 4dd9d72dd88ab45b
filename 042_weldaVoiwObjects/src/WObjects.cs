/*
 * Keeps store objects in one list, so Count, Item and enumeration all see them in the order
 * AddItem and AppendWObjects added them; duplicates are kept.
 */
using System.Collections;
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A list of store objects, in the order they were added.</summary>
    public class WObjects : IWObjects
    {
        private readonly List<IWObject> _items = new List<IWObject>();

        public int Count => _items.Count;

        /// <summary>
        /// Index runs from 0 to Count - 1; outside that range the list throws.
        /// </summary>
        public IWObject Item(int index) => _items[index];

        public void AddItem(IWObject item) => _items.Add(item);

        public void AppendWObjects(IWObjects items)
        {
            foreach (IWObject item in items)
            {
                _items.Add(item);
            }
        }

        public void Clear() => _items.Clear();

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
