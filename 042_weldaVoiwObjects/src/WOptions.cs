using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Option groups by name (e.g. "common", "audit"), each a set of named values.</summary>
    public class WOptions : IWOptions
    {
        private readonly List<WOption> _items = new List<WOption>();

        public int Count => _items.Count;

        public IWOption ItemByName(string name) => _items.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Adds the group of option values, replacing a group of the same name.</summary>
        public void Add(WOption option)
        {
            Remove(option.Name);
            _items.Add(option);
        }

        /// <summary>Removes the group of the name; false when there is none.</summary>
        public bool Remove(string name) => _items.RemoveAll(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase)) > 0;
    }
}
