namespace weldaVo.Work.Tools
{
    /// <summary>The plug-in host of the PowerPoint add-in.</summary>
    public class PowerPointPlugInHost : WPlugInHost
    {
        /// <summary>Makes this the host of the process.</summary>
        public PowerPointPlugInHost()
        {
            ThisHost = this;
        }

        /// <summary>The add-in's ribbon, through which plug-ins click its buttons.</summary>
        public IPowerPointRibbon PowerPointRibbon { get; set; }

        public enum SupportedActions
        {
            saveasToServer,
            Compare,
            Open,
            CreateNew,
            BeforeSave,
            Save,
            Print,
            BeforeClose,
            Close,
            CloseFinal
        }
    }
}
