using System;
using weldaVo.iwObjects;

namespace weldaVo.iwAgent
{
    /// <summary>The end of an activity (succeeded, failed or offline), shown as a result in the panel.</summary>
    public class WServiceResultEventArgs : WServiceEventArgs
    {
        public DateTime Timestamp { get; set; }

        public WIPCActivityType ActivityType { get; set; }

        public WServiceResultColorCode ColorCode { get; set; }

        /// <summary>What the result links to (documents, files); none when null.</summary>
        public WIPCActivityResultDetail[] Details { get; set; }
    }
}
