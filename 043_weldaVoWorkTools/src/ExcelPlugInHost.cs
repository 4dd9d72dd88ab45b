namespace weldaVo.Work.Tools
{
    /// <summary>The plug-in host of the Excel add-in.</summary>
    public class ExcelPlugInHost : WPlugInHost
    {
        public enum SupportedActions
        {
            saveasToServer
        }
    }
}
