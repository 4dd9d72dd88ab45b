using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Opens documents for editing: each is downloaded to its local copy, checked out to it
    /// (unless the user has it already) and started with its program. A document another user
    /// has checked out is opened read-only.
    /// </summary>
    public class WShellFileOpenCmd : WDocumentCommand
    {
        protected override void Run(IWDocument document)
        {
            if (document.IsCheckedOut && !IsCheckedOutByMe(document))
            {
                Log.Info($"{document.ID} is checked out by {document.in_use_by}, opening it read-only");
                StartFile(DownloadReadOnly(document));
                return;
            }
            string path = Download(document);
            if (!document.IsCheckedOut)
            {
                CheckOut(document, path);
            }
            StartFile(path);
        }
    }
}
