/*
 * Keeps query parameters as text key/value pairs in the order added, each key at most once, and
 * enumerates them in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The parameters of a REST query, as text, in the order added; a key is held once.</summary>
    public class WRestQuery : IWRestQuery
    {
        private readonly List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();

        public IWRestQuery Add(string key, object value)
        {
            // Removing first keeps keys unique and moves a re-added key to the end: adding a, then
            // b, then a again enumerates b, a.
            Remove(key);
            _items.Add(new KeyValuePair<string, string>(key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
            return this;
        }

        public bool ContainsKey(string key) => _items.Any(i => i.Key == key);

        /// <summary>
        /// An absent key yields null, the Value of a default pair.
        /// </summary>
        public object GetValue(string key) => _items.FirstOrDefault(i => i.Key == key).Value;

        public void Remove(string key) => _items.RemoveAll(i => i.Key == key);

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
