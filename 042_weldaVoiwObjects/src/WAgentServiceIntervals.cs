namespace weldaVo.iwObjects
{
    /// <summary>
    /// The agent's service intervals, by kind, in milliseconds: how long the agent waits for the
    /// update service to answer (Response, default one minute) and how long after its start it
    /// checks for updates unasked (Delay, default 30 seconds), how often it looks for changed
    /// local copies (SyncCheckin, default five minutes). Settings ResponseInterval, DelayInterval
    /// and SyncCheckinInterval under <see cref="WSettings.Key"/> change them.
    /// </summary>
    public static class WAgentServiceIntervals
    {
        public static int GetValue(WAgentServiceIntervalType type)
        {
            switch (type)
            {
                case WAgentServiceIntervalType.Response:
                    return WSettings.Read("ResponseInterval", 60000);
                case WAgentServiceIntervalType.SyncCheckin:
                    return WSettings.Read("SyncCheckinInterval", 300000);
                default:
                    return WSettings.Read("DelayInterval", 30000);
            }
        }
    }
}
