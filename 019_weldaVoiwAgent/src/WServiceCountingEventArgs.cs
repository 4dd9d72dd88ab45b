using weldaVo.iwObjects;

namespace weldaVo.iwAgent
{
    /// <summary>One more begun activity of a kind already shown as a request: the request counts it.</summary>
    public class WServiceCountingEventArgs : WServiceEventArgs
    {
        public WIPCActivityType ActivityType { get; set; }
    }
}
