/*
 * Presents the grid. It owns an IFilePickerGridView and its view model, loads containers or
 * documents through Open, manages columns and items, and tracks selection. It raises Navigate,
 * OpenDocument, Selected, focus and count-change events for its owner. Helper methods read
 * IWObject or container values to build SearchItem values and to test whether a search result lies
 * in the current folder or workspace. It is IDisposable.
 */
namespace weldaVo.iwFilePicker
{
    using System;
    using System.Threading.Tasks;

    using global::weldaVo.iwFilePicker.AddRemoveColumn;
    using global::weldaVo.iwFilePicker.SearchPanel;
    using global::weldaVo.iwFilePicker.TabBar;
    using global::weldaVo.IWInterfaces;
    using global::weldaVo.iwFilePicker.FilterMenu;

    public interface IFilePickerGridPresenter : IDisposable
    {
        IFilePickerGridView View { get; }

        IWWeldaVoServer ServerInstance { get; set; }

        /// <summary>
        /// SelectedItems is an array with a setter, so callers replace the whole selection at once.
        /// </summary>
        IFilePickerItem[] SelectedItems
        {
            get; set;
        }

        IFilePickerContainer GridPresenterCurrentItemsParent
        {
            get; set;
        }

        string GridConfigurationId { get; }

        IFilePickerContainer DataGridContainer { get; }

        IFilePickerDataGridRowCountModel RowCountModel { get; }

        IFilePickerDataGridViewModel ViewModel { get; }

        event EventHandler<IFilePickerContainer> Navigate;

        event EventHandler<IFilePickerDocument> OpenDocument;

        event EventHandler<IFilePickerItem> Selected;

        event EventHandler GotFocus;

        event EventHandler UnSelected;

        event EventHandler RecordCountChange;

        /// <summary>
        /// Carries the new selected count as an int, whereas RecordCountChange carries no data.
        /// </summary>
        event EventHandler<int> SelectedRecordCountChange;

        /// <summary>
        /// Opening a container returns a Task, while opening a document is synchronous; the
        /// argument type picks the overload.
        /// </summary>
        Task Open(IFilePickerContainer container);
        void Open(IFilePickerDocument document);

        void AddColumns(IFilePickerContainer oItem);

        void ClearColumns();

        void ClearItems();

        /// <summary>
        /// Method to determine the search item belongs to the current context/container/workspace
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        bool InCurrentFolderOrWorkspace(SearchItem e);

        /// <summary>
        /// Takes a nullable WSTypes, so a caller may pass no object type.
        /// </summary>
        TabBarSearchItemsSource GetCurrentFolderOrWorkspaceWSType(WSTypes? objectType);

        string GetContainerName(IWObject wObject);

        bool IsWorkSpace(IFilePickerContainer e);

        /// <summary>
        /// Build the search item by examining the item that was double-clicked/selected
        /// </summary>
        SearchItem BuildSearchItem(IFilePickerContainer e);

        string GetContainerId(IWObject wObject);

        string GetContainerDatabase(IWObject wObject);

        bool GetClientWorspaceView(IFilePickerContainer e);

        /// <summary>
        /// Returns a Task; the view's UpdateGridColumns takes a configuration ID, a container and a
        /// view model instead.
        /// </summary>
        Task UpdateGridColumns();
    }
}
