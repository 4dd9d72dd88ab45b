/*
 * Builds the versions view model for a document asynchronously through a REST document agent; a
 * token allows cancellation.
 */
using System.Threading.Tasks;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.VersionPanel;
using System.Threading;


namespace weldaVo.iwFilePicker
{
    public interface IFilePickerVersionDataService
    {
        Task<FilePickerVersionsViewModel> DocumentVersionViewModel(IWRestDocumentAgent agent, IWDocument document, CancellationToken token);
    }
}
