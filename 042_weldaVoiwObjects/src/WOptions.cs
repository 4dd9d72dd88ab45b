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
    }
}
