/*
 * Keeps a document's trustees in a list, in the order they were added, read by index or by
 * enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The trustees of a document's security.</summary>
    public class WACLs : IWACLs
    {
        private readonly List<IWACL> _items = new List<IWACL>();

        public int Count => _items.Count;

        /// <summary>
        /// The index is zero-based, and one outside 0 to Count - 1 throws as List does.
        /// </summary>
        public IWACL ItemByIndex(int index) => _items[index];

        public void Add(IWACL acl) => _items.Add(acl);

        public void Clear() => _items.Clear();

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
