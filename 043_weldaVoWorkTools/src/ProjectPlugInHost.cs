namespace weldaVo.Work.Tools
{
    /// <summary>The plug-in host of the Project add-in.</summary>
    public class ProjectPlugInHost : WPlugInHost
    {
        /// <summary>Makes this the host of the process.</summary>
        public ProjectPlugInHost()
        {
            ThisHost = this;
        }

        /// <summary>The add-in's ribbon, through which plug-ins click its buttons.</summary>
        public IProjectRibbon ProjectRibbon { get; set; }

        public enum SupportedActions
        {
            saveasToServer,
            DocumentOpen,
            ProjectNew,
            IMWProcDocumentBeforeSave,
            ProjectAfterSave,
            DocumentBeforeClose
        }
    }
}
