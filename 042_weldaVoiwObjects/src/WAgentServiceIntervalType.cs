namespace weldaVo.iwObjects
{
    /// <summary>The kinds of the agent's service intervals.</summary>
    public enum WAgentServiceIntervalType
    {
        Response,
        Delay,
        SyncCheckin
    }
}
