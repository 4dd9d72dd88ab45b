using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Shows a server document (e.g. a PDF just saved) in the program the system has for it ("ViewPDF"): its read-only local copy is started.</summary>
    public class WAddinViewDocument : WAddinCommand, IWAddinView
    {
        public void View(object owner, IWDocument document, IWOptions options)
        {
            Options = options ?? Options;
            VelveMexProcess.Start(Fetch(document, true).FullName);
        }

        protected override int ExecuteCommand() => 0;
    }
}
