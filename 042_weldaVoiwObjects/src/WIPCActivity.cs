namespace weldaVo.iwObjects
{
    /// <summary>An activity a client process reports to the agent.</summary>
    public class WIPCActivity : WIPCMessageBase
    {
        /// <summary>The stage of the activity a message reports.</summary>
        public enum EState
        {
            Begin,
            End,
            Error
        }

        public WIPCActivityType ActivityType { get; set; }

        public EState State { get; set; }

        public string Message { get; set; }

        public WIPCActivityResultDetail[] ResultDetails { get; set; }

        public WIPCActivityErrorDetail[] ErrorDetails { get; set; }
    }
}
