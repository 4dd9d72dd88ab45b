using weldaVo.IWInterfaces;

namespace weldaVo.iwCommands
{
    /// <summary>Prints documents: each local copy is downloaded and handed to its program's print verb.</summary>
    public class WShellFilePrintCmd : WDocumentCommand
    {
        protected override void Run(IWDocument document)
        {
            StartFile(Download(document), "print");
        }
    }
}
