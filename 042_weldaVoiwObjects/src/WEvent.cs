using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A command the add-in runs for an event or ribbon ID: the class (OnAction, its full type
    /// name) and the assembly it is loaded from.
    /// </summary>
    public class WEvent : IWEvent
    {
        public string EventId { get; set; }

        public string AssemblyName { get; set; }

        public string OnAction { get; set; }
    }
}
