/*
 * Stores each additional property's text under its name, wrapped in a WAdditionalProperty.
 */
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Named text values of an object beyond its profile.</summary>
    public class WAdditionalProperties : IWAdditionalProperties
    {
        private readonly Dictionary<string, WAdditionalProperty> _items = new Dictionary<string, WAdditionalProperty>();

        public int Count => _items.Count;

        /// <summary>
        /// Adding a name already present replaces its value instead of throwing, so the last value
        /// wins.
        /// </summary>
        public void AddItem(string name, string value) => _items[name] = new WAdditionalProperty(value);

        /// <summary>
        /// A null or unknown name gives null rather than throwing, and names match
        /// case-sensitively.
        /// </summary>
        public IWAdditionalProperty ItemByName(string name) => name != null && _items.TryGetValue(name, out var item) ? item : null;
    }
}
