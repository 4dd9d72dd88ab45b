namespace weldaVo.iwObjects
{
    /// <summary>An activity a client process reports to the agent.</summary>
    public class WIPCActivity
    {
        public WIPCActivityType ActivityType { get; set; }
    }
}
