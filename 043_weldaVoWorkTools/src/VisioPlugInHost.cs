namespace weldaVo.Work.Tools
{
    /// <summary>The plug-in host of the Visio add-in.</summary>
    public class VisioPlugInHost : WPlugInHost
    {
        public enum SupportedActions
        {
            saveasToServer
        }
    }
}
