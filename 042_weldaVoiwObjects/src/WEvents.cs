using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The server events the add-ins react to.</summary>
    public class WEvents
    {
        private readonly List<WEvent> _events = new List<WEvent>();

        public int Count => _events.Count;

        public void Add(WEvent wEvent) => _events.Add(wEvent);

        /// <summary>The event with the ID (compared without case); null when none.</summary>
        public IWEvent ItemByEventId(string eventId) =>
            _events.FirstOrDefault(e => string.Equals(e.EventId, eventId, StringComparison.OrdinalIgnoreCase));
    }
}
