using weldaVo.IWInterfaces;

namespace weldaVo.Work.Tools
{
    /// <summary>
    /// Makes the plug-in host of an Office add-in, which becomes the host of the process
    /// (<see cref="WPlugInHost.ThisHost"/>). The add-ins make theirs when Office first asks for
    /// their automation object.
    /// </summary>
    public static class WPlugInHostFactory
    {
        public static WordPlugInHost CreateWordPlugInHost(IWOptions options, bool initWorkers) => new WordPlugInHost();

        public static ExcelPlugInHost CreateExcelPlugInHost(IWOptions options, bool initWorkers) => new ExcelPlugInHost();

        public static PowerPointPlugInHost CreatePowerPointPlugInHost(IWOptions options, bool initWorkers) => new PowerPointPlugInHost();

        public static ProjectPlugInHost CreateProjectPlugInHost(IWOptions options, bool initWorkers) => new ProjectPlugInHost();

        public static VisioPlugInHost CreateVisioPlugInHost(IWOptions options, bool initWorkers) => new VisioPlugInHost();
    }
}
