using System.Xml;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Reads an add-in's command configuration: each &lt;event id="…" assembly="…" onAction="…"/&gt;
    /// element names the class that runs for an event or ribbon ID and the assembly it comes from.
    /// </summary>
    public class WConfigMgr
    {
        private WEvents _events;

        /// <summary>The host the configuration is read for (Word, Excel, …).</summary>
        public string ApplicationName { get; set; }

        /// <summary>Reads the events of the document; no document leaves no events.</summary>
        public void RetrieveConfigInformation(XmlDocument config)
        {
            _events = null;
            if (config == null)
            {
                Log.Warn("no command configuration to read");
                return;
            }
            _events = new WEvents();
            foreach (XmlElement element in config.GetElementsByTagName("event"))
            {
                _events.Add(new WEvent
                {
                    EventId = element.GetAttribute("id"),
                    AssemblyName = element.GetAttribute("assembly"),
                    OnAction = element.GetAttribute("onAction")
                });
            }
        }

        /// <summary>The events read last; null before a configuration was read.</summary>
        public object GetWSEvents()
        {
            return _events;
        }
    }
}
