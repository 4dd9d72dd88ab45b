using weldaVo.iwObjects;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Reports activities and requests of a client process to the agent, through the agent's
    /// status report pipe. When the agent does not run, nothing is delivered and the caller goes on.
    /// </summary>
    public static class WAgentCommunicator
    {
        private const string AgentPipeName = "weldaVo Work status report service pipe";

        public static bool ActivityBegin(WIPCActivityType activityType, string message)
        {
            return Send(new WIPCActivity { ActivityType = activityType, State = WIPCActivity.EState.Begin, Message = message });
        }

        public static bool ActivityEnd(WIPCActivityType activityType, string message, WIPCActivityResultDetail[] details)
        {
            return Send(new WIPCActivity { ActivityType = activityType, State = WIPCActivity.EState.End, Message = message, ResultDetails = details });
        }

        public static bool ActivityError(WIPCActivityType activityType, string message, WIPCActivityErrorDetail[] details)
        {
            return Send(new WIPCActivity { ActivityType = activityType, State = WIPCActivity.EState.Error, Message = message, ErrorDetails = details });
        }

        /// <summary>True when the agent took the request.</summary>
        public static bool SendNonIntegratedRequest(WIPCNonIntegratedRequest request)
        {
            return WIPCClient<WIPCNonIntegratedRequest>.Send(AgentPipeName, request);
        }

        private static bool Send(WIPCActivity activity)
        {
            return WIPCClient<WIPCActivity>.Send(AgentPipeName, activity);
        }
    }
}
