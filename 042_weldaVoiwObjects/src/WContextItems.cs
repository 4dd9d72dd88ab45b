using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Named values handed to a command; names are compared without case, a later value replaces an earlier one.</summary>
    public class WContextItems : IWContextItems
    {
        private readonly List<WContextItem> _items = new List<WContextItem>();

        public IWContextItem ItemByName(string name) => _items.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));

        public void Add(string name, object value)
        {
            RemoveByName(name);
            _items.Add(new WContextItem(name, value));
        }

        public void Clear() => _items.Clear();

        public object ObjectByName(string name) => ItemByName(name)?.Object;

        public void RemoveByName(string name) => _items.RemoveAll(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
