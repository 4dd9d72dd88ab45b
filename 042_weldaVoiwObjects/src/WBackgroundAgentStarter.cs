namespace weldaVo.iwObjects
{
    /// <summary>Starts and stops the background agent process.</summary>
    public static class WBackgroundAgentStarter
    {
    }
}
