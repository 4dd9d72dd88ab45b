using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The servers the client knows, in the order of the settings.</summary>
    public class WWeldaVoServers : IWWeldaVoServers
    {
        private readonly List<IWWeldaVoServer> _items = new List<IWWeldaVoServer>();

        public int Count => _items.Count;

        public IWWeldaVoServer Item(int index) => _items[index];

        public void Add(IWWeldaVoServer server) => _items.Add(server);

        /// <summary>The server with this display name or host name (compared without case).</summary>
        public IWWeldaVoServer ItemByID(string id)
        {
            return _items.FirstOrDefault(s => string.Equals(s.Display_name, id, StringComparison.OrdinalIgnoreCase)
                || string.Equals(weldaVo.Utilities.UrlUtil.GetRelativeUrl(s.Url, true), id, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
