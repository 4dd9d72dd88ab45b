namespace weldaVo.iwObjects
{
    /// <summary>Starts and stops the background link service process (iwlBackground.exe beside the agent).</summary>
    public static class WBackgroundIwlStarter
    {
        public const string ProcessName = "iwlBackground";

        public static bool StartIfNotRunning() => WProcessStarter.StartIfNotRunning(ProcessName);

        public static void StopIfRunning() => WProcessStarter.StopIfRunning(ProcessName);
    }
}
