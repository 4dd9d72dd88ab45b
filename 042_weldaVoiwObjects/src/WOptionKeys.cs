using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Named option values in the order they were added; names are compared without case.</summary>
    public class WOptionKeys : IWOptionKeys
    {
        private readonly List<WContextItem> _items = new List<WContextItem>();

        public int Count => _items.Count;

        /// <summary>Adds the value, or replaces the value already held under the name.</summary>
        public void Add(string name, string value)
        {
            _items.RemoveAll(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
            _items.Add(new WContextItem(name, value));
        }

        public IWContextItem ItemByIndex(int index) => _items[index];

        public IWContextItem ItemByName(string name) => _items.FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));

        public string ValueByName(string name) => ItemByName(name)?.Object as string;
    }
}
