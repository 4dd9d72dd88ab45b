namespace weldaVo.iwObjects
{
    /// <summary>Starts the help process (iwhelp.exe beside the agent) when it is installed and not running.</summary>
    public static class WweldaVoStayexecStarter
    {
        public const string ProcessName = "iwhelp";

        public static bool StartIfNotRunning() => WProcessStarter.StartIfNotRunning(ProcessName);
    }
}
