namespace weldaVo.Work.Tools
{
    /// <summary>The plug-in host of the Project add-in.</summary>
    public class ProjectPlugInHost : WPlugInHost
    {
        public enum SupportedActions
        {
            saveasToServer
        }
    }
}
