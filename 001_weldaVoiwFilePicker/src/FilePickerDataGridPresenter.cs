/*
 * Shows a file picker container's children in a data grid view and turns grid activity into
 * presenter events and persisted settings. The view's Open, focus, selection, column reorder, sort
 * and resize events are wired in the constructor and removed in Dispose. A double-clicked
 * container raises Navigate, and a double-clicked document raises OpenDocument. Open(container)
 * loads the children off the UI thread and builds the grid rows. Open and UpdateGridColumns each
 * hold a one-slot semaphore for their whole body and end by moving the view model into a
 * visibility state that drives the spinner, the records area and the "no results" panels.
 */
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid.Models;
using weldaVo.iwFilePicker.DataGrid.ViewModels;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using static weldaVo.iwFilePicker.Common.FilePickerConstants;

namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// Presents the contents of a file picker container in a data grid.
    /// </summary>
    public class FilePickerDataGridPresenter : IFilePickerGridPresenter, IDisposable
    {
        #region Variables

        /// <summary>
        /// Initial count of one lets only one Open or UpdateGridColumns run at a time; each
        /// releases the slot in its finally block, so an early return or an exception still frees
        /// it.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// RowCount is -1 while a load is pending, and afterwards holds the number of rows built;
        /// the finally blocks in Open and UpdateGridColumns read it to choose between the records
        /// state and the no-records state.
        /// </summary>
        private readonly IFilePickerDataGridRowCountModel _rowCountModel = new DataGrid.Models.FilePickerDataGridRowCountModel();
        private readonly IFilePickerGridView _view;
        private readonly IFilePickerDataGridViewModel _viewModel;

        /// <summary>
        /// Backing field for ServerInstance; the setter also copies the value into the view model.
        /// </summary>
        IWWeldaVoServer _serverInstance;

        /// <summary>
        /// Set at the start of every Open call, before the semaphore is awaited, so it holds the
        /// container of the most recent request even while an earlier load is still running.
        /// </summary>
        IFilePickerContainer _dataGridContainer;

        #endregion Variables

        #region Events

        /// <summary>
        /// Occurs when [navigate].
        /// </summary>
        public event EventHandler<IFilePickerContainer> Navigate;

        /// <summary>
        /// Occurs when [open document].
        /// </summary>
        public event EventHandler<IFilePickerDocument> OpenDocument;

        /// <summary>
        /// Occurs when [selected].
        /// </summary>
        public event EventHandler<IFilePickerItem> Selected;

        /// <summary>
        /// Occurs when [got focus].
        /// </summary>
        public event EventHandler GotFocus;

        /// <summary>
        /// Occurs when [un selected].
        /// </summary>
        public event EventHandler UnSelected;

        /// <summary>
        /// Occurs when [record count change].
        /// </summary>
        public event EventHandler RecordCountChange;

        /// <summary>
        /// Occurs when [selected record count change].
        /// </summary>
        public event EventHandler<int> SelectedRecordCountChange;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <value>
        /// The view.
        /// </value>
        public IFilePickerGridView View => _view;

        /// <summary>
        /// Gets or sets the server instance.
        /// </summary>
        /// <value>
        /// The server instance.
        /// </value>
        public IWWeldaVoServer ServerInstance
        {
            get
            {
                return _serverInstance;
            }

            // Copies the value into the view model as well, so both hold the same server instance.
            set
            {
                _serverInstance = value;
                if (_viewModel != null)
                {
                    _viewModel.ServerInstance = value;
                }
            }
        }

        /// <summary>
        /// Gets the data grid configuration identifier.
        /// </summary>
        /// <value>
        /// The data grid configuration identifier.
        /// </value>
        public string GridConfigurationId => _view != null ? _view.GridConfigurationId : "";

        /// <summary>
        /// Gets the data grid container.
        /// </summary>
        /// <value>
        /// The data grid container.
        /// </value>
        public IFilePickerContainer DataGridContainer =>
                    (_view != null && !string.IsNullOrEmpty(GridConfigurationId)) ? _dataGridContainer : null;

        /// <summary>
        /// Gets the row count model.
        /// </summary>
        /// <value>
        /// The row count model.
        /// </value>
        public IFilePickerDataGridRowCountModel RowCountModel { get => _rowCountModel; }
        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        public IFilePickerDataGridViewModel ViewModel { get => _viewModel; }
        /// <summary>
        /// Gets or sets the grid presenter current items parent.
        /// </summary>
        /// <value>
        /// The grid presenter current items parent.
        /// </value>
        public IFilePickerContainer GridPresenterCurrentItemsParent { get; set; }

        #endregion Properties

        /// <summary>
        /// Gets or sets the selected items.
        /// </summary>
        public IFilePickerItem[] SelectedItems { get; set; } = Array.Empty<IFilePickerItem>();
        /// <summary>
        /// Reused buffer for SelectionChanged; it is cleared on every event and copied into
        /// SelectedItems with ToArray, so callers never hold a reference to it.
        /// </summary>
        private readonly List<IFilePickerItem> _gridSelectedItems = new List<IFilePickerItem>();


        /// <summary>
        /// Initializes a new instance of the <see cref="FilePickerDataGridPresenter" /> class.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <exception cref="ArgumentNullException">view</exception>
        protected FilePickerDataGridPresenter(IFilePickerGridView view)
        {
            // A null view fails here, so later code can rely on _view being set, even though some
            // members still check it.
            _view = view ?? throw new ArgumentNullException(nameof(view));
            // The view model comes from a replaceable static factory rather than a direct
            // constructor call.
            _viewModel = FilePickerDataGridViewModel.CreateInstance.Invoke();

            // Event handling
            _view.Open += View_Open;
            _view.GotFocus += View_GotFocus;
            _view.ColumnTrackReordered += _view_ColumnTrackReordered;
            _view.ColumnReordered += View_ColumnReordered;
            _view.SelectionChanged += View_SelectionChanged;
            _view.ColumnSorted += View_ColumnSorted;
            _view.ColumnSizeChanged += View_ColumnSizeChanged;


            // The view model is assigned as the view's data context after the handlers are
            // attached, so the visibility properties set in SetDataGridState reach the view
            // through it.
            _view.ViewDataContext = _viewModel;
        }

        private void _view_ColumnTrackReordered(object sender, ColumnTrackReorderEventArgs e)
        {
            // Column drag tracking is only reported; persisting the new order is handled
            // separately by View_ColumnReordered.
            TrackColumnReordered(e);
        }

        private void TrackColumnReordered(ColumnTrackReorderEventArgs e)
        {
            // Builds the tracking payload by merging the active view with the column details; the
            // numeric values are sent as strings, so a move of the third of five columns to the
            // first position sends "5", the start position and the end position as text.
            Dictionary<string, object> clientAttributes = new Dictionary<string, object>()
                                {
                                    {"activeView ", FilePickerSegmentHandler.GetActiveView()}
                                };

            Dictionary<string, object> customEventAttributes = new Dictionary<string, object>()
                                    {
                                        {"name", e.ColumnName},
                                        {"numColumns", e.NumColumns.ToString()},
                                        {"columnStartPosition", e.ColumnStartPosition.ToString()},
                                        {"columnEndPosition", e.ColumnEndPosition.ToString()}
                                    };

            clientAttributes = FilePickerPresenterCommon.MergeDictionaries(clientAttributes, customEventAttributes);
            FilePickerSegmentHandler.SendDataToSegment("Reorder Grid Columns", clientAttributes);
        }

        /// <summary>
        /// Handles the ColumnReordered event of the View control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The reordered columns.</param>
        private void View_ColumnReordered(object sender, ObservableCollection<DataGridColumn> e)
        {
            // Nothing is saved when there is no grid configuration id or when it maps to
            // WST_UNKNOWN, because WriteViewByType needs a known type.
            if (_view == null || _viewModel == null || string.IsNullOrEmpty(GridConfigurationId) ||
                FilePickerDataServiceBase.DataGridToWSType(GridConfigurationId) == WSTypes.WST_UNKNOWN)
            {
                return;
            }
            // Sorting by DisplayIndex gives the on-screen order instead of the collection order;
            // columns with DisplayIndex 2, 0 and 1 are handed on as 0, 1, 2.
            var orderedDataGridColumns = e.OrderBy(a => a.DisplayIndex).ToList();
            var columns = _viewModel.GenerateWsTypesColumns(GridConfigurationId, orderedDataGridColumns);
            // An empty column set is not written, so a failed generation cannot overwrite the
            // saved layout with nothing.
            if (columns.Length == 0)
            {
                return;
            }
            FilePickerDataServiceBase.WriteViewByType(FilePickerDataServiceBase.DataGridToWSType(GridConfigurationId), columns);
        }
        /// <summary>
        /// Views the column size changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void View_ColumnSizeChanged(Object sender, ObservableCollection<DataGridColumn> e)
        {
            // Saves the column widths for the grid's type. Unlike the reorder handler, this one
            // has no guard for an empty configuration id or an unknown type.
            FilePickerDataServiceBase.WriteViewColumnWidthByType(FilePickerDataServiceBase.DataGridToWSType(GridConfigurationId),
                _viewModel.GenerateWsTypesWidthColumns(GridConfigurationId, e.ToList()));
        }
        /// <summary>
        /// Views the got focus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void View_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Re-raises the view's focus event with the original sender and arguments.
            GotFocus?.Invoke(sender, e);
        }

        /// <summary>
        /// Handles the Open event of the View control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        private void View_Open(object sender)
        {
            try
            {
                // Only rows wrapped in CDataGridObject react; any other sender is ignored.
                if (sender is CDataGridObject cDataGridObject)
                {
                    var filePickerItem = cDataGridObject.Item;
                    if (filePickerItem is IFilePickerContainer filePickerContainer)
                    {
                        // Recording the container here is what lets InCurrentFolderOrWorkspace
                        // later treat a search without a container id as scoped to this folder or
                        // workspace.
                        GridPresenterCurrentItemsParent = filePickerContainer;
                        // The presenter does not load the container itself; the Navigate
                        // subscriber decides what to open next.
                        Navigate?.Invoke(sender, filePickerContainer);
                    }
                    else if (filePickerItem is IFilePickerDocument filePickerDocument)
                    {
                        Open(filePickerDocument);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from subscribers are logged, so an exception does not leave the view's
                // event handler.
                Log.PublishException(ExceptionType.Error, ex);
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the View control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void View_SelectionChanged(object sender, EventArgs e)
        {
            // Cleared before the null check, so even with no view the previous selection is
            // dropped from the buffer.
            _gridSelectedItems.Clear();
            if (_view == null)
            {
                return;
            }
            var selectedItems = _view.SelectedItems;
            var selectedCount = _view.SelectedItemsCount;
            // The count is reported before the item list is rebuilt, so a subscriber reading
            // SelectedItems during this event still sees the previous selection.
            SelectedRecordCountChange?.Invoke(this, selectedCount);

            if (selectedItems != null)
            {
                // Every selected entry must be a CDataGridObject; any other type makes the foreach
                // cast throw.
                foreach (CDataGridObject selectedItem in selectedItems)
                {
                    _gridSelectedItems.Add(selectedItem.Item);
                }
                SelectedItems = _gridSelectedItems.ToArray();
                // UnSelected is raised whenever the view returns a list, including a non-empty
                // one. Selected may follow it.
                UnSelected?.Invoke(sender, e);
            }

            // ItemSelected event
            if (selectedItems == null || selectedItems.Count == 0)
            {
                return;
            }

            // Selected is raised only for a non-empty selection, and only when it holds a document
            // or a container.
            var firstSelectedItem = GetFirstSelectedItem(selectedItems);
            if (firstSelectedItem != null)
            {
                Selected?.Invoke(sender, firstSelectedItem);
            }
        }

        /// <summary>
        /// Gets the first selected item.
        /// </summary>
        /// <param name="viewSelectedItems">The view selected items.</param>
        /// <returns></returns>
        private static IFilePickerItem GetFirstSelectedItem(IList viewSelectedItems)
        {
            var cDataGridObjects = viewSelectedItems.Cast<CDataGridObject>().ToList();
            // Documents take priority over containers no matter where they sit in the selection;
            // with a folder selected first and a document second, the document is returned. A
            // selection with neither gives null.
            var selectedItem = cDataGridObjects.FirstOrDefault(item => item.Item is IFilePickerDocument)
                               ?? cDataGridObjects.FirstOrDefault(item => item.Item is IFilePickerContainer);

            return selectedItem?.Item;
        }

        /// <summary>
        /// Handles the column sorted.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DataGridSortingEventArgs"/> instance containing the event data.</param>
        private void View_ColumnSorted(object sender, DataGridSortingEventArgs e)
        {
            TrackColumnSort(e);
        }

        private void TrackColumnSort(DataGridSortingEventArgs e)
        {
            Dictionary<string, object> clientAttributes = new Dictionary<string, object>
                {
                    {"activeView ", FilePickerSegmentHandler.GetActiveView()}
                };
            // Any direction other than Descending, including no direction at all, is reported as
            // "Ascending".
            string ascDesc = "Ascending";
            if (e.Column.SortDirection == System.ComponentModel.ListSortDirection.Descending)
            {
                ascDesc = "Descending";
            }

            // The column header is sent as text via ToString, so the reported name is whatever the
            // header object prints.
            Dictionary<string, object> customEventAttributes = new Dictionary<string, object>()
                                    {
                                        {"columnName", e.Column.Header.ToString()},
                                        {"sortType", ascDesc}
                                    };

            clientAttributes = FilePickerPresenterCommon.MergeDictionaries(clientAttributes, customEventAttributes);
            // Sent under the event name "Column Sorted" after merging with the active view
            // attribute.
            FilePickerSegmentHandler.SendDataToSegment("Column Sorted", clientAttributes);
        }

        /// <summary>
        /// Opens the specified container.
        /// </summary>
        /// <param name="container">The container.</param>
        public async Task Open(IFilePickerContainer container)
        {
            try
            {
                // Assigned before the semaphore wait, so DataGridContainer and the view model
                // point to the new container even while an earlier Open still holds the semaphore.
                _dataGridContainer = container;
                _viewModel.CurrentContainer = container;
                // Resetting to -1 means that if loading fails or the container is null, the
                // finally block sees no rows and shows the no-records state.
                _rowCountModel.RowCount = -1;

                await _semaphore.WaitAsync();

                // Resets the visibilities first so the previous container's spinner or results are
                // not left showing. A null container stops here, but the finally block still runs
                // and shows the no-records state.
                SetDataGridState(DataGridStates.None, container);

                if (container == null)
                {
                    return;
                }

                // Existing rows are removed before the spinner is shown, so old results are not
                // visible during the fetch.
                ClearItems();
                SetDataGridState(DataGridStates.RetrievingData, container);

                IFilePickerItem[] containerChildren = null;
                // For an advanced search whose criteria are all unsupported, the container's
                // Children are never read and the grid gets zero rows. Otherwise Children is read
                // on a thread pool thread so a slow fetch does not block the UI thread.
                if (NotSupportedAdvancedSearchCritria(container))
                {
                    containerChildren = Array.Empty<IFilePickerItem>();
                }
                else
                {
                    //retrieving data
                    containerChildren = await Task.Run(() => container.Children);
                }
                var gridObjects = new ObservableCollection<CDataGridObject>();
                if (container != null)
                {
                    // Each row gets its zero-based position as an automation id, so three children
                    // get "0", "1" and "2".
                    var autoIdInt = 0;
                    foreach (var item in containerChildren)
                    {
                        CDataGridObject gridObject = new CDataGridObject(item) { AUTOMATIONID = autoIdInt.ToString() };
                        gridObjects.Add(gridObject);
                        autoIdInt++;
                    }

                    // Set before the columns are set up. If SetUpGridColumns throws, the count is
                    // still in place and the finally block shows the records state.
                    _rowCountModel.RowCount = gridObjects.Count;
                    // The view builds the columns and binds the rows for this container, using the
                    // view model for configuration.
                    _view.SetUpGridColumns(container, _viewModel, gridObjects);
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex);
            }
            finally
            {
                // Only a positive count shows the records state. Zero, or -1 after a failure or a
                // null container, shows the no-records state.
                if (_rowCountModel.RowCount > 0)
                {
                    SetDataGridState(DataGridStates.RetrievedRecords, container);
                }
                else
                {
                    SetDataGridState(DataGridStates.NoRecordsRetrieved, container);
                }

                // RecordCountChange event
                RecordCountChange?.Invoke(this, EventArgs.Empty);

                _semaphore.Release();
            }
        }

        /// <summary>
        /// Opens the specified document.
        /// </summary>
        /// <param name="document">The document.</param>
        public void Open(IFilePickerDocument document)
        {
            try
            {
                if (document == null)
                {
                    return;
                }

                // The opened document becomes the whole selection, replacing any earlier
                // SelectedItems.
                SelectedItems = new IFilePickerItem[] { document };

                // The view, not the presenter, is passed as the sender.
                OpenDocument?.Invoke(_view, document);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Update the grid columns to the ones specified on the new grid configuration identifier.
        /// </summary>
        public async Task UpdateGridColumns()
        {
            try
            {
                // Waits behind any Open in progress, so the columns are rebuilt only after that
                // load has finished.
                await _semaphore.WaitAsync();
                SetDataGridState(DataGridStates.None, DataGridContainer);

                // DataGridContainer is null when no container has been opened or when the view has
                // no grid configuration id, and in either case the columns are not rebuilt.
                if (DataGridContainer == null)
                {
                    return;
                }

                SetDataGridState(DataGridStates.UpdatingGridColumns, DataGridContainer);
                // Rebuilds the columns from the current GridConfigurationId without reloading the
                // rows.
                View.UpdateGridColumns(GridConfigurationId, DataGridContainer, _viewModel);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex);
            }
            finally
            {
                // The row count comes from the last Open, since this method does not reload rows.
                if (RowCountModel.RowCount > 0)
                {
                    SetDataGridState(DataGridStates.UpdatedGridColumns, DataGridContainer);
                }
                else
                {
                    SetDataGridState(DataGridStates.NoRecordsUpdatedGridColumns, DataGridContainer);
                }

                _semaphore.Release();
            }
        }

        /// <summary>
        /// Nots the supported advanced search critria.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <returns></returns>
        private static bool NotSupportedAdvancedSearchCritria(IFilePickerContainer container)
        {
            // Only search containers are checked; any other container always counts as supported.
            if (container is IFilePickerSearch filePickerSearch)
            {
                // The check applies only to searches from the advanced search panel that have at
                // least one criterion. Basic searches and empty criteria lists fall through to
                // false.
                if (filePickerSearch.SearchItem?.SearchItemsSource == TabBar.TabBarSearchItemsSource.AdvancedSearchPanel &&
                    filePickerSearch.SearchItem.AdvancedSearchCriterias.Count > 0)
                {
                    var searchType = filePickerSearch.SearchItem.SearchType;
                    foreach (var advancedSearch in filePickerSearch.SearchItem.AdvancedSearchCriterias)
                    {
                        // One supported criterion is enough to allow the search. For email
                        // searches, a criterion with the id "imProfileType" also counts as
                        // supported. With two criteria and neither supported for the search type,
                        // the loop ends and true is returned.
                        if ((AdvancedSearch.Controls.AdvancedSearchViewModelFactory.IsSupportedAdvancedSearchCriteria(advancedSearch.Id.ToString(), searchType)) ||
                        (searchType == SearchType.Emails && advancedSearch.Id.ToString() == "imProfileType"))
                        {
                            return false;
                        }
                    }
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Clears the items.
        /// </summary>
        public void ClearItems()
        {
            _view?.ClearItems();
        }

        /// <summary>
        /// Clears the columns.
        /// </summary>
        public void ClearColumns()
        {
            _view?.ClearColumns();
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<CDataGridObject> GetItems()
        {
            // Returns null when there is no view.
            return _view?.GetItems();
        }

        /// <summary>
        /// Adds the columns.
        /// </summary>
        public void AddColumns(IFilePickerContainer oContainer)
        {
            try
            {
                // Rows and columns are both cleared first, so the grid ends up with exactly the
                // container's columns, or with none if the container has none.
                ClearItems();
                ClearColumns();
                var oColumns = oContainer.GetColumns();
                if (oColumns != null && oColumns.Length !=0)
                {
                    foreach (var oColumn in oColumns)
                    {
                        var clonedItem = (IFilePickerGridColumn)TransFormedColumn(oColumn);
                        // A rebuilt column whose ID is null takes the source column's ID. For
                        // non-text columns the object is the source itself, so this assignment
                        // leaves it unchanged.
                        clonedItem.ID = clonedItem.ID ?? oColumn.ID;
                        _view?.AddColumn(clonedItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure part way through is logged, and the columns added before it stay in
                // the view.
                Log.PublishException(ExceptionType.Error, ex);
            }
        }
        private IFilePickerGridColumn TransFormedColumn(IFilePickerGridColumn oColumn)
        {
            // Only text columns are rebuilt, with their header and name passed through
            // ColumnDisplayNameMapping. Columns of any other type are returned as the same
            // instance.
            if (oColumn.Type == DataGridColumnType.Text)
            {
                return new DataGrid.CFilePickerGridColumn(DataGrid.ColumnDisplayNameMapping.GetColumnHeader(oColumn.Header), DataGrid.ColumnDisplayNameMapping.GetColumnName(oColumn.Name), oColumn.Type);
            }
            return oColumn;
        }

        /// <summary>
        /// Determines whether [is in current folder or workspace] [the specified e].
        /// </summary>
        /// <param name="e">The <see cref="SearchItem"/> instance containing the event data.</param>
        /// <returns>
        ///   <c>true</c> if [is in current folder or workspace] [the specified e]; otherwise, <c>false</c>.
        /// </returns>
        public bool InCurrentFolderOrWorkspace(SearchItem e)
        {
            // True when the search names no container and a container was opened from the grid,
            // meaning the search falls back to the current folder or workspace.
            return string.IsNullOrEmpty(e.ContainerId) && GridPresenterCurrentItemsParent != null;
        }

        /// <summary>
        /// Gets the current folder or workspace ws type.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <returns></returns>
        public TabBar.TabBarSearchItemsSource GetCurrentFolderOrWorkspaceWSType(WSTypes? objectType)
        {
            if (objectType != null)
            {
                // Workspace types map to WorkSpace. Folder, any-folder and cabinet types map to
                // Folder, and client types map to Client. Null and every other type give None.
                switch (objectType)
                {
                    case WSTypes.WST_WORKSPACE:
                    case WSTypes.WAllWorkspaces:
                        return TabBar.TabBarSearchItemsSource.WorkSpace;
                    case WSTypes.WST_FOLDER:
                    case WSTypes.AnyFolder:
                    case WSTypes.Cabinet:
                        return TabBar.TabBarSearchItemsSource.Folder;
                    case WSTypes.WST_Client:
                        return TabBar.TabBarSearchItemsSource.Client;
                    default:
                        return TabBar.TabBarSearchItemsSource.None;
                }
            }

            return TabBar.TabBarSearchItemsSource.None;
        }

        /// <summary>
        /// Gets the name of the container.
        /// </summary>
        /// <param name="wObject">The w object.</param>
        /// <returns></returns>
        public string GetContainerName(IWObject wObject)
        {
            // Workspaces and folders give their Name, and clients give their Description. Any
            // other object, including null, gives an empty string.
            if (wObject is IWWorkspace workspace)
            {
                return workspace.Name;
            }
            if (wObject is IWFolder wObjectFolder)
            {
                return wObjectFolder.Name;
            }
            if (wObject is IWClient wObjectClient)
            {
                return wObjectClient.Description;
            }

            return string.Empty;
        }

        /// <summary>
        /// Determines the object is workspace ot not.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool IsWorkSpace(IFilePickerContainer e)
        {
            // Shortcuts to workspaces count as workspaces here too.
            return e.WObject != null && (e.WObject is IWWorkspace || e.WObject is IWWorkspaceShortcut);
        }

        /// <summary>
        /// Determines the object is client ot not.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool IsClient(IFilePickerContainer e)
        {
            // A null WObject gives false.
            return e.WObject is IWClient;
        }

        /// <summary>
        /// Builds the search term.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public SearchItem BuildSearchItem(IFilePickerContainer e)
        {
            IWObject wObject;
            var id = string.Empty;
            string name = string.Empty;
            SearchType searchType = SearchType.None;
            TabBar.TabBarSearchItemsSource searchItemsSource = TabBar.TabBarSearchItemsSource.None;

            // A workspace is searched for folders and a client for workspaces. Any other container
            // keeps SearchType.None with an empty id and name.
            if (IsWorkSpace(e))
            {
                wObject = e.WObject;
                // A workspace shortcut wrapper is searched by its target's ID, and any other
                // workspace object by its own ID. The name is read through IWWorkspace, so an
                // object that does not implement it leaves the name null.
                id = (wObject is WObjectWrappers.WWorkspaceShortcutWrapper) ? (wObject as WObjectWrappers.WWorkspaceShortcutWrapper).TargetID : wObject.ID;
                name = ((wObject as IWWorkspace)?.Name);
                searchType = SearchType.Folders;
                searchItemsSource = TabBar.TabBarSearchItemsSource.WorkSpace;
            }
            else if (IsClient(e))
            {
                wObject = e.WObject;
                // The id is set only when the object is a WClientWrapper, and any other client
                // leaves it empty.
                id = (wObject is WObjectWrappers.WClientWrapper clientWrapper) ? clientWrapper.ID : string.Empty;
                name = (wObject as IWClient)?.Description;
                searchType = SearchType.Workspaces;
                searchItemsSource = TabBar.TabBarSearchItemsSource.Client;
            }

            // The search term text is empty; the search is scoped by the container fields. The
            // database is resolved through GetContainerDatabase, so shortcuts point to their
            // target's database.
            var searchItem = new SearchItem(searchType, string.Empty)
            {
                ContainerId = id,
                ContainerName = name,
                ContainerWSTypes = e.SelectedContainerWSTypes,
                SearchItemsSource = searchItemsSource,
                SelectedContainerDatabase = GetContainerDatabase(e.WObject)
            };

            return searchItem;
        }

        #region IDisposable Implementation

        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The semaphore is disposed before the handlers are removed and the view is
                // cleared, so any later Open or UpdateGridColumns call on this presenter will fail
                // when it tries to wait.
                _semaphore.Dispose();
                UnregisterEventHandlers();
                _view.ClearItems();
                _view.ClearColumns();
                // Removing the data context detaches the view model from the view.
                _view.ViewDataContext = null;
            }
        }

        /// <summary>
        /// Mirrors the handler subscriptions made in the constructor one for one.
        /// </summary>
        private void UnregisterEventHandlers()
        {
            _view.Open -= View_Open;
            _view.GotFocus -= View_GotFocus;
            _view.ColumnTrackReordered -= _view_ColumnTrackReordered;
            _view.ColumnReordered -= View_ColumnReordered;
            _view.SelectionChanged -= View_SelectionChanged;
            _view.ColumnSorted -= View_ColumnSorted;
            _view.ColumnSizeChanged -= View_ColumnSizeChanged;
        }

        /// <summary>
        /// Gets or sets the factory that creates a presenter for a view.
        /// </summary>
        public static Func<IFilePickerGridView, IFilePickerGridPresenter> CreateInstance { get; set; } =
            (view) =>
            {
                // The constructor is protected, so outside code gets presenters through this
                // replaceable factory.
                return new FilePickerDataGridPresenter(view);
            };

        /// <summary>
        /// Disposes the presenter when it is done with its functions.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) already does all the cleanup, so finalization is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Get container id of the specified iwobject
        /// </summary>
        /// <param name="wObject">iwobject type can be any ex: workspace,folder.</param>
        /// <returns>container id.</returns>
        public string GetContainerId(IWObject wObject)
        {
            // A shortcut gives its target's ID and any other object gives its own ID. Null gives
            // an empty string.
            return wObject == null ? string.Empty : (wObject is IWObjectShortcut) ? (wObject as IWObjectShortcut).TargetID : wObject.ID;
        }

        /// <summary>
        /// Gets the database of the specified iwobject.
        /// </summary>
        /// <param name="wObject">The iwobject can be any type eg:folder,workspace.</param>
        /// <returns>iwObjectDatabase.</returns>
        public string GetContainerDatabase(IWObject wObject)
        {
            // Same rule as GetContainerId: shortcuts give the target database, and null gives an
            // empty string.
            return wObject == null ? string.Empty : (wObject is IWObjectShortcut) ? (wObject as IWObjectShortcut).TargetDatabase : wObject.Database;
        }

        #endregion //IDisposable Implementation

        #region -- Generic Container Getter --
        /// <summary>
        /// Gets the client worspace view.
        /// </summary>
        /// <param name="e">The event.</param>
        /// <returns>true of false</returns>
        public bool GetClientWorspaceView(IFilePickerContainer e)
        {
            // True for workspaces (including shortcuts) and for clients. These are the containers
            // BuildSearchItem gives a search type to.
            return IsWorkSpace(e) || IsClient(e);
        }
        #endregion

        private void SetDataGridState(DataGridStates dataGridSate, IFilePickerContainer container)
        {
            // Without a view, a spinner or a view model, nothing changes at all, including
            // SearchItem.
            if (_view == null || _view.Spinner == null || _viewModel == null)
            {
                return;
            }

            // Cleared on every state change. Only the no-records branch can set it again, through
            // IsFromSearch, so it holds a search only while a search's empty result is shown.
            _viewModel.SearchItem = null;
            switch (dataGridSate)
            {
                // Loading states show only the spinner. The no-records panel and the records area
                // are hidden.
                case DataGridStates.RetrievingData:
                case DataGridStates.UpdatingGridColumns:
                    _viewModel.NoRecordsVisibility = System.Windows.Visibility.Collapsed;
                    _viewModel.SpinnerVisibility = System.Windows.Visibility.Visible;
                    _view.Spinner.Begin();
                    _viewModel.DataGridRecordsVisibility = System.Windows.Visibility.Collapsed;
                    break;
                // Finished states stop the spinner and show the records area.
                case DataGridStates.RetrievedRecords:
                case DataGridStates.UpdatedGridColumns:
                    _viewModel.NoRecordsVisibility = System.Windows.Visibility.Collapsed;
                    _view.Spinner.Stop();
                    _viewModel.SpinnerVisibility = System.Windows.Visibility.Hidden;
                    _viewModel.DataGridRecordsVisibility = System.Windows.Visibility.Visible;
                    break;
                // For an empty search result the records area is hidden and the search-specific
                // message is shown. For an empty folder the grid stays visible, with the
                // non-search message.
                case DataGridStates.NoRecordsRetrieved:
                case DataGridStates.NoRecordsUpdatedGridColumns:
                    _view.Spinner.Stop();
                    _viewModel.SpinnerVisibility = System.Windows.Visibility.Hidden;
                    _viewModel.NoRecordsVisibility = System.Windows.Visibility.Visible;

                    if (!IsFromSearch(container))
                    {
                        _viewModel.DataGridRecordsVisibility = System.Windows.Visibility.Visible;
                        _viewModel.NoResultsNonSearchVisibility = System.Windows.Visibility.Visible;
                        _viewModel.NoResultsSearchVisibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        _viewModel.DataGridRecordsVisibility = System.Windows.Visibility.Collapsed;
                        _viewModel.NoResultsNonSearchVisibility = System.Windows.Visibility.Collapsed;
                        _viewModel.NoResultsSearchVisibility = System.Windows.Visibility.Visible;
                    }

                    break;
                // Covers DataGridStates.None and any other value: the spinner is stopped and
                // hidden and nothing else is shown.
                default:
                    _viewModel.NoRecordsVisibility = System.Windows.Visibility.Collapsed;
                    _view.Spinner.Stop();
                    _viewModel.SpinnerVisibility = System.Windows.Visibility.Hidden;
                    _viewModel.DataGridRecordsVisibility = System.Windows.Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Besides answering the question, this also stores the search item in the view model. Only
        /// searches from the basic or advanced search panel count.
        /// </summary>
        private bool IsFromSearch(IFilePickerContainer container)
        {
            if (container is IFilePickerSearch filePickerSearch && filePickerSearch.SearchItem != null &&
                (filePickerSearch.SearchItem.SearchItemsSource == TabBar.TabBarSearchItemsSource.BasicSearchPanel ||
                filePickerSearch.SearchItem.SearchItemsSource == TabBar.TabBarSearchItemsSource.AdvancedSearchPanel))
            {
                if (_viewModel != null)
                {
                    _viewModel.SearchItem = filePickerSearch.SearchItem;
                }

                return true;
            }

            return false;
        }
    }
}
