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

        public WContextItems()
        {
        }

        /// <summary>A collection kept under a cache key (see <see cref="Clear(string)"/>).</summary>
        public WContextItems(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public IWContextItem ItemByName(string name) => _items.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));

        public void Add(string name, object value)
        {
            RemoveByName(name);
            _items.Add(new WContextItem(name, value));
        }

        public void Clear() => _items.Clear();

        public object ObjectByName(string name) => ItemByName(name)?.Object;

        public void RemoveByName(string name) => _items.RemoveAll(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Empties the collection kept under the key; another key leaves it as it is.</summary>
        public void Clear(string key)
        {
            if (string.Equals(key, Key, StringComparison.OrdinalIgnoreCase))
            {
                Clear();
            }
        }

        /// <summary>Adds the other collection's values, replacing values of the same names.</summary>
        public void Append(IWContextItems other)
        {
            if (other is WContextItems items && !ReferenceEquals(items, this))
            {
                foreach (WContextItem item in items._items.ToList())
                {
                    Add(item.Name, item.Object);
                }
            }
        }
    }
}
