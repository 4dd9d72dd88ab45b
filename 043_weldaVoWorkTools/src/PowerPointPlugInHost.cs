namespace weldaVo.Work.Tools
{
    /// <summary>The plug-in host of the PowerPoint add-in.</summary>
    public class PowerPointPlugInHost : WPlugInHost
    {
        public enum SupportedActions
        {
            saveasToServer,
            Compare
        }
    }
}
