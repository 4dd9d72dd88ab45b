namespace weldaVo.iwObjects
{
    /// <summary>The agent's service intervals, by kind.</summary>
    public static class WAgentServiceIntervals
    {
    }
}
