namespace weldaVo.iwFilePicker
{
    using System.Threading;
    using System.Threading.Tasks;
    using weldaVo.IWInterfaces;

    /// <summary>
    /// Provides support for data fetch services.
    /// </summary>
    public interface IFilePickerDataService
    {
        /// <summary>
        /// Retrieves the file picker recent workspaces.
        /// </summary>
        /// <param name="cancelToken"> Token to cancel the request.</param>
        /// <returns> The recent workspaces.</returns>
        Task<IWWorkspace[]> GetRecentWorkspaces(CancellationToken cancelToken);

        /// <summary>
        /// Retrieves the file picker recent documents.
        /// </summary>
        /// <param name="cancelToken"> Token to cancel the request.</param>
        /// <returns> The recent documents.</returns>
        Task<IWDocument[]> GetRecentDocuments(CancellationToken cancelToken);
    }
}
