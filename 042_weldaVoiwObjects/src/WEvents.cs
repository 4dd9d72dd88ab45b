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

        /// <summary>
        /// The event with the ID (compared without case), else the event of the control the ID
        /// numbers a copy of ("weldaVo.WorkSiteOpen2" gives "weldaVo.WorkSiteOpen"), else an event
        /// whose ID ending in '.' begins the ID ("weldaVo.Field." for "weldaVo.Field.Author");
        /// null when none.
        /// </summary>
        public IWEvent ItemByEventId(string eventId) =>
            Find(eventId) ?? Find(eventId?.TrimEnd("0123456789".ToCharArray())) ??
            _events.FirstOrDefault(e => e.EventId.EndsWith(".", StringComparison.Ordinal) && eventId != null && eventId.StartsWith(e.EventId, StringComparison.OrdinalIgnoreCase));

        private IWEvent Find(string eventId) =>
            _events.FirstOrDefault(e => string.Equals(e.EventId, eventId, StringComparison.OrdinalIgnoreCase));
    }
}
