namespace weldaVo.Work.Tools
{
    /// <summary>The plug-in host of the Visio add-in.</summary>
    public class VisioPlugInHost : WPlugInHost
    {
        /// <summary>Makes this the host of the process.</summary>
        public VisioPlugInHost()
        {
            ThisHost = this;
        }

        /// <summary>The add-in's ribbon, through which plug-ins click its buttons.</summary>
        public IVisioRibbon VisioRibbon { get; set; }

        public enum SupportedActions
        {
            saveasToServer,
            Open,
            New,
            BeforeSave,
            SessionSaveAs,
            CloseCancelled,
            AfterClose
        }
    }
}
