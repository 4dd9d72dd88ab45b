using System;
using System.Collections.Generic;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The cost-recovery (billing codes) settings of the add-ins: the time spent on each open
    /// document, by its path, counted on each tick of a timer whose interval the add-in sets.
    /// </summary>
    public class WCostRecovery : IWCostRecovery
    {
        private static readonly Lazy<WCostRecovery> _instance = new Lazy<WCostRecovery>(() => new WCostRecovery());
        private readonly Dictionary<string, long> _costs = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        private readonly WScheduler _timer = new WScheduler();

        public static WCostRecovery Instance() => _instance.Value;

        /// <summary>The tick interval in ms; the timer starts when a handler is added.</summary>
        public int Interval
        {
            get => _timer.Interval;
            set => _timer.Interval = value;
        }

        public event EventHandler CostTick
        {
            add
            {
                _timer.Tick += value;
                _timer.Start();
            }
            remove => _timer.Tick -= value;
        }

        /// <summary>The time (ms) counted for the document; 0 when none.</summary>
        public long GetCost(string key)
        {
            lock (_costs)
            {
                return key != null && _costs.TryGetValue(key, out long cost) ? cost : 0;
            }
        }

        public void Remove(string key)
        {
            lock (_costs)
            {
                _costs.Remove(key);
            }
        }

        /// <summary>Adds time (ms) to the document's count.</summary>
        public void UpdateCost(string key, long cost)
        {
            lock (_costs)
            {
                _costs[key] = GetCost(key) + cost;
            }
        }
    }
}
