/*
 * Fetches the visible profile attributes per database for documents, workspaces and folders
 * through an IWRestFormAgent, and builds a field view model for one object and one attribute.
 */
namespace weldaVo.iwFilePicker
{
    using System.Threading.Tasks;

    using weldaVo.iwFilePicker.ProfilePanel;
    using weldaVo.IWInterfaces;

    public interface IFilePickerProfilesDataService
    {
        /// <summary>
        /// The Get methods are asynchronous and return attribute ID arrays; the Create methods are
        /// synchronous and handle one attribute per call.
        /// </summary>
        Task<WSProfileAttributeID[]> GetDocumentVisibleAttributes(IWRestFormAgent agent, string database);

        Task<WSProfileAttributeID[]> GetWorkspaceVisibleAttributes(IWRestFormAgent agent, string database);

        Task<WSProfileAttributeID[]> GetFolderVisibleAttributes(IWRestFormAgent agent, string database);

        IFilePickerProfileViewModel CreateDocumentProfileViewModel(IWDocument document, WSProfileAttributeID attributeId);

        IFilePickerProfileViewModel CreateWorkspaceProfileViewModel(IWWorkspace workspace, WSProfileAttributeID attributeId);

        IFilePickerProfileViewModel CreateFolderProfileViewModel(IWFolder folder, WSProfileAttributeID attributeId);
    }
}
