namespace weldaVo.iwObjects
{
    /// <summary>The counts of a service's pending requests, for the agent's window.</summary>
    public class WServiceCountingEventArgs : System.EventArgs
    {
    }
}
