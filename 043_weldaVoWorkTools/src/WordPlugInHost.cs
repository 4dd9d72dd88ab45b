namespace weldaVo.Work.Tools
{
    /// <summary>The plug-in host of the Word add-in and the actions it tells plug-ins about.</summary>
    public class WordPlugInHost : WPlugInHost
    {
        public enum SupportedActions
        {
            saveasToServer,
            OnInsertFooter,
            OnUpdateCustomDocumentProperties,
            Compare
        }
    }
}
