namespace weldaVo.iwObjects
{
    /// <summary>
    /// Asks the agent to act on a local copy opened by a program without the add-in (resume its
    /// monitoring, or save and sync it).
    /// </summary>
    public class WIPCNonIntegratedRequest : WIPCMessageBase
    {
        public string FilePath { get; set; }

        /// <summary>The process that has the file open.</summary>
        public string OpenProcName { get; set; }

        public WIPCActivityType RequestActivity { get; set; }

        public string ExtensionId { get; set; }
    }
}
