namespace weldaVo.Work.Tools
{
    /// <summary>The plug-in host of the Word add-in and the actions it tells plug-ins about.</summary>
    public class WordPlugInHost : WPlugInHost
    {
        /// <summary>Makes this the host of the process.</summary>
        public WordPlugInHost()
        {
            ThisHost = this;
        }

        /// <summary>The add-in's ribbon, through which plug-ins click its buttons.</summary>
        public IWordRibbon WordRibbon { get; set; }

        public enum SupportedActions
        {
            saveasToServer,
            OnInsertFooter,
            OnUpdateCustomDocumentProperties,
            Compare,
            OnOpen,
            OnNew,
            OnBeforeSave,
            OnBeforePrint,
            OnBeforeClose
        }
    }
}
