using System.Collections;
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A list of strings, e.g. "name=value" properties of a filing request.</summary>
    public class WStrings : IWStrings
    {
        private readonly List<string> _items = new List<string>();

        public int Count => _items.Count;

        public string ItemByIndex(int index) => _items[index];

        public void AddItem(string item) => _items.Add(item);

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
