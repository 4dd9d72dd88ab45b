using weldaVo.IWInterfaces;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Opens documents without taking them: each is downloaded to its local copy and started
    /// with its program; nothing is checked out (the default of links from the web).
    /// </summary>
    public class WProtectedFileOpenCmd : WDocumentCommand
    {
        protected override void Run(IWDocument document)
        {
            StartFile(Download(document));
        }
    }
}
