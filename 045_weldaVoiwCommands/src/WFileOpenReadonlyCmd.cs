using weldaVo.IWInterfaces;

namespace weldaVo.iwCommands
{
    /// <summary>Opens documents read-only: each local copy is downloaded, marked read-only and started.</summary>
    public class WFileOpenReadonlyCmd : WDocumentCommand
    {
        protected override void Run(IWDocument document)
        {
            StartFile(DownloadReadOnly(document));
        }
    }
}
