namespace weldaVo.Work.Tools
{
    /// <summary>The plug-in host of the Excel add-in.</summary>
    public class ExcelPlugInHost : WPlugInHost
    {
        /// <summary>Makes this the host of the process.</summary>
        public ExcelPlugInHost()
        {
            ThisHost = this;
        }

        /// <summary>The add-in's ribbon, through which plug-ins click its buttons.</summary>
        public IExcelRibbon ExcelRibbon { get; set; }

        public enum SupportedActions
        {
            saveasToServer,
            FileOpen,
            NewWorkbook,
            BeforeSave,
            AfterSave,
            BeforePrint,
            BeforeClose
        }
    }
}
