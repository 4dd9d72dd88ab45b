namespace telveTo
{
    /// <summary>
    /// One step of an uninstall or cleanup as reported to the caller's progress view.
    /// </summary>
    public class ProgressReport
    {
        public EStatus Status { get; set; }

        public int PercentComplete { get; set; }

        /// <summary>
        /// The exit code of the step's process; null until it has ended.
        /// </summary>
        public int? ExitCode { get; set; }

        public string Output { get; set; }
    }
}
