using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The query part of a request URL: each key set once (a later value replaces an earlier
    /// one), written as "key=value&amp;…" in the order first set, values URL-encoded.
    /// </summary>
    public class WQueryBuilder
    {
        private readonly List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();

        public string this[string key]
        {
            get => _items.FirstOrDefault(item => item.Key == key).Value;
            set
            {
                int index = _items.FindIndex(item => item.Key == key);
                var pair = new KeyValuePair<string, string>(key, value);
                if (index >= 0)
                {
                    _items[index] = pair;
                }
                else
                {
                    _items.Add(pair);
                }
            }
        }

        public override string ToString()
        {
            return string.Join("&", _items.Where(item => item.Value != null).Select(item => item.Key + "=" + WebUtility.UrlEncode(item.Value)));
        }
    }
}
