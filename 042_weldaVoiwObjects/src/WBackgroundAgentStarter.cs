namespace weldaVo.iwObjects
{
    /// <summary>Starts and stops the background agent process (iwAgentBackground.exe beside the agent).</summary>
    public static class WBackgroundAgentStarter
    {
        public const string ProcessName = "iwAgentBackground";

        public static bool StartIfNotRunning() => WProcessStarter.StartIfNotRunning(ProcessName);

        public static void StopIfRunning() => WProcessStarter.StopIfRunning(ProcessName);
    }
}
