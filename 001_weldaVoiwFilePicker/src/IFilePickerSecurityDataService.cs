/*
 * Builds a FilePickerSecurityViewModel asynchronously for a document, a workspace or a folder.
 * Each method uses the REST agent that matches its object kind and takes a cancellation token.
 */
namespace weldaVo.iwFilePicker
{
    using System.Threading;
    using System.Threading.Tasks;

    using weldaVo.iwFilePicker.SecurityPanel;
    using weldaVo.IWInterfaces;

    public interface IFilePickerSecurityDataService
    {
        Task<FilePickerSecurityViewModel> CreateDocumentSecurityViewModel(IWRestDocumentAgent agent, IWDocument doc, CancellationToken token);

        Task<FilePickerSecurityViewModel> CreateWorkspaceSecurityViewModel(IWRestWorkspaceAgent agent, IWWorkspace workspace, CancellationToken token);

        Task<FilePickerSecurityViewModel> CreateFolderSecurityViewModel(IWRestFolderAgent agent, IWFolder folder, CancellationToken token);
    }
}
