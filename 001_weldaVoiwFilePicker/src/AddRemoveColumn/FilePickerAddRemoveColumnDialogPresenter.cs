/*
 * Runs a modal dialog in which the user picks which grid columns a file picker container shows and
 * in what order. ShowDialogEx builds a fresh view model and fills its displayed and available
 * lists from the column settings service, relabelling some columns by container kind. It then
 * hands the model to the view as its DataContext and shows the view modally. While the dialog is
 * open, the view raises events. The private handlers answer them by moving Column objects within
 * and between the model's two observable collections, reading the model back from DataContext each
 * time. After a save, the displayed column IDs are written through CFilePickerGridColumns, stored
 * widths may be cleared, and analytics events are sent through FilePickerSegmentHandler.
 */
using weldaVo.iwFilePicker.AddRemoveColumn;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.DataGrid.Models;
using weldaVo.iwFilePicker.DataService;
using weldaVo.IWInterfaces;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;


namespace weldaVo.iwFilePicker.AddRemoveColumn
{
    /// <summary>
    /// Also acts as its own analytics source: Track asks GetFilePickerAnalyticInfo for the payload
    /// it sends with each event.
    /// </summary>
    public class FilePickerAddRemoveColumnDialogPresenter : IFilePickerAddRemoveColumnDialogPresenter, IDisposable, IFilePickerAnalytic
    {
        /// <summary>
        /// Set once by the constructor and never replaced. Its DataContext is the only place the
        /// handlers find the view model.
        /// </summary>
        private readonly IFilePickerAddRemoveColumnDialogView _view;
        /// <summary>
        /// Set by ShowDialogEx before the lists are filled, and read again by the reset handler.
        /// When it is null, FinalizeColumns stamps the grid id but renames nothing.
        /// </summary>
        private IFilePickerContainer? _oCurrent = null;
        /// <summary>
        /// ShowDialog clears this flag before each showing, and UpdateConfiguredLists passes its
        /// value on when saving.
        /// </summary>
        public bool ResetClicked { get {return _view != null && _view.ResetClicked;}}
        /// <summary>
        /// Must be set before ShowDialogEx. It picks the width settings type, is stamped on every
        /// column, and names the grid for the segment snapshots.
        /// </summary>
        public string GridConfigurationId { get; set; } = string.Empty;
        private readonly IColumnSettingsService _columnSettingsService;

        /// <summary>
        /// Private, so instances come only from CreateInstance. It throws ArgumentNullException for
        /// a null view or server. It subscribes eleven view events, and UnSubscribeEvents removes
        /// the same eleven, so any new event needs a line in both places.
        /// </summary>
        private FilePickerAddRemoveColumnDialogPresenter(IFilePickerAddRemoveColumnDialogView view, IWWeldaVoServer server)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
            var v = server ?? throw new ArgumentNullException(nameof(server));

            _columnSettingsService = ColumnSettingsService.CreateInstance(v);

            _view.AddColumnToConfigureList += View_AddColumnToConfigureList;
            _view.AddColumnBackToAvailableList += View_AddColumnBackToAvailableList;
            _view.RemoveItemFromAvailableList += View_RemoveItemFromAvailableList;
            _view.RemoveItemFromConfiguredList += View_RemoveItemFromConfiguredList;
            _view.MoveUpDisplayedItem += View_MoveUpDisplayedItem;
            _view.MoveDownDisplayedItem += View_MoveDownDisplayedItem;
            _view.MoveToTopDisplayedItem += View_MoveToTopDisplayedItem;
            _view.MoveToBottomDisplayedItem += View_MoveToBottomDisplayedItem;
            _view.ResetToDefaultConfiguredList += View_ResetToDefaultConfiguredList;
            _view.SaveConfiguredChanges += View_SaveConfiguredChanges;
            _view.UpdateListOnDragDrop += View_UpdateListOnDragDrop;

            // Starting false means closing the dialog without the save event counts as a cancel in
            // ShowDialogEx.
            DialogResult = false;
        }

        /// <summary>
        /// Acts only on the first selected displayed column. It looks that column up by ColumnId
        /// and moves it from its CurrentIndex to its NewIndex, both read from the Column object
        /// itself.
        /// </summary>
        private void View_UpdateListOnDragDrop(object? sender, EventArgs e)
        {
            if (_view.DataContext is not FilePickerAddRemoveColumnDialogViewModel viewModel
                || !viewModel.IsDisplayedColumnSelected)
            {
                return;
            }

            var selected = viewModel.DisplayedColumns
                .FirstOrDefault(c => c.ColumnId == viewModel.SelectedDisplayedColumns[0].ColumnId);

            if (selected != null)
            {
                viewModel.DisplayedColumns.Move(selected.CurrentIndex, selected.NewIndex);
            }
        }

        /// <summary>
        /// Only raises the flag. Persisting happens in ShowDialogEx once ShowDialog has returned.
        /// </summary>
        private void View_SaveConfiguredChanges(object? sender, EventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Rebuilt on every read from the current DisplayedColumns, not cached.
        /// </summary>
        public WSProfileAttributeID[] GetConfiguredColumns
        {
            get
            {
                return GetUserUpdatedConfiguredColumn();               
            } 
        }

        public bool DialogResult { get; set; }

        /// <summary>
        /// Copies ColumnIds in display order. For example, displayed Name, Author, Date gives those
        /// three IDs in that order. An empty array comes back if DataContext is not the view model
        /// or nothing is displayed.
        /// </summary>
        private WSProfileAttributeID[] GetUserUpdatedConfiguredColumn()
        {
            if (_view.DataContext is not FilePickerAddRemoveColumnDialogViewModel viewModel)
            {
                return [];
            }

            var viewModelDisplayedColumnsCount = viewModel.DisplayedColumns.Count;
            if (viewModelDisplayedColumnsCount == 0)
            {
                return [];
            }

            var configuredArray = new WSProfileAttributeID[viewModelDisplayedColumnsCount];
            for (var i = 0; i < viewModelDisplayedColumnsCount; i++)
            {
                configuredArray[i] = viewModel.DisplayedColumns[i].ColumnId;
            }
            return configuredArray;
        }

        /// <summary>
        /// Reloads from the default columns rather than the saved configuration. It then empties
        /// the width array, which later makes ShowDialogEx store empty widths. The event is tracked
        /// even when DataContext is not the view model.
        /// </summary>
        private void View_ResetToDefaultConfiguredList(object? sender, EventArgs e)
        {
            if (_view.DataContext is FilePickerAddRemoveColumnDialogViewModel viewModel)
            {
                PopulateAllColumns(viewModel, false);
                viewModel.ColumnsWidthConfiguration = [];
            }

            Track("Reset to Default Clicked");
        }

        /// <summary>
        /// Passing true loads the user's configured list and false loads the defaults. Displayed
        /// columns are sorted by ColumnOrder. Available columns are the allowed ones whose display
        /// name matches no displayed name, sorted by name. For example, allowed Name, Author, Size
        /// with configured Name leaves Author and Size. The match is by display name, so it relies
        /// on FinalizeColumns renaming both lists the same way.
        /// </summary>
        private void PopulateAllColumns(FilePickerAddRemoveColumnDialogViewModel viewModel, bool getConfiguredColumns)
        {
            var lconfiguredColumns = getConfiguredColumns ?
                _columnSettingsService.GetConfiguredList(_oCurrent) :
               _columnSettingsService.GetDefaultColumns(_oCurrent);

            var lAvailableClmns = _columnSettingsService.GetAllowedViewList(_oCurrent);

            var finalizedDisplayedColumns = FinalizeColumns(lconfiguredColumns, _oCurrent).OrderBy(i => i.ColumnOrder);
            var finalizedAvailableColumns = FinalizeColumns(lAvailableClmns, _oCurrent).Where(
                a => finalizedDisplayedColumns.All(d => d.ColumnDisplayName != a.ColumnDisplayName)).OrderBy(i => i.ColumnDisplayName);

            PopulateColumns(finalizedDisplayedColumns, viewModel.DisplayedColumns);
            PopulateColumns(finalizedAvailableColumns, viewModel.AvailableColumns);
        }

        /// <summary>
        /// Replaces the target's contents with the given columns, in the given order. If either
        /// argument is null, the target is left untouched.
        /// </summary>
        private static void PopulateColumns(IEnumerable<FilePickerAddRemoveColumnDialogViewModel.Column>? columns,
            ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column>? targetCollection)
        {
            if (columns == null || targetCollection == null)
            {
                return;
            }

            targetCollection.Clear();
            foreach (var col in columns)
            {
                targetCollection.Add(col);
            }
        }

        /// <summary>
        /// If the column is already last, it is moved to its own index.
        /// </summary>
        private void View_MoveToBottomDisplayedItem(object? sender, EventArgs e)
        {
            if (_view.DataContext is not FilePickerAddRemoveColumnDialogViewModel viewModel)
            {
                return;
            }

            if (viewModel.IsDisplayedColumnSelected == false)
            {
                return;
            }

            // IndexOf compares the selected object itself, so a selected item that is not in
            // DisplayedColumns gives -1 and nothing moves.
            var index = viewModel.DisplayedColumns.IndexOf(viewModel.SelectedDisplayedColumns[0]);
            if (index != -1)
            {
                viewModel.DisplayedColumns.Move(index, viewModel.DisplayedColumns.Count - 1);
            }
        }

        private void View_MoveToTopDisplayedItem(object? sender, EventArgs e)
        {
            if (_view.DataContext is not FilePickerAddRemoveColumnDialogViewModel viewModel)
            {
                return;
            }

            if (viewModel.IsDisplayedColumnSelected == false)
            {
                return;
            }

            var index = viewModel.DisplayedColumns.IndexOf(viewModel.SelectedDisplayedColumns[0]);
            if (index != -1)
            {
                viewModel.DisplayedColumns.Move(index, 0);
            }
        }

        /// <summary>
        /// The upper bound check stops the last item moving. With Count 5, index 4 fails 4 + 1 &lt;
        /// 5.
        /// </summary>
        private void View_MoveDownDisplayedItem(object? sender, EventArgs e)
        {
            if (_view.DataContext is not FilePickerAddRemoveColumnDialogViewModel viewModel)
            {
                return;
            }

            if (viewModel.IsDisplayedColumnSelected == false)
            {
                return;
            }

            var index = viewModel.DisplayedColumns.IndexOf(viewModel.SelectedDisplayedColumns[0]);
            if (index != -1 && index + 1 < viewModel.DisplayedColumns.Count)
            {
                viewModel.DisplayedColumns.Move(index, index + 1);
            }
        }

        private void View_MoveUpDisplayedItem(object? sender, EventArgs e)
        {
            if (_view.DataContext is not FilePickerAddRemoveColumnDialogViewModel viewModel)
            {
                return;
            }

            if (viewModel.IsDisplayedColumnSelected == false)
            {
                return;
            }

            var index = viewModel.DisplayedColumns.IndexOf(viewModel.SelectedDisplayedColumns[0]);
            // One check covers both a missing item (-1 gives -2) and the first item (0 gives -1),
            // so neither moves.
            if (index - 1 >= 0)
            {
                viewModel.DisplayedColumns.Move(index, index - 1);
            }
        }

        /// <summary>
        /// Matches the incoming objects to available columns by ColumnId and ignores anything that
        /// is not a Column. ToList finishes the query before removing, so the collection is not
        /// changed while the query still enumerates it.
        /// </summary>
        private void View_RemoveItemFromAvailableList(object? sender, List<object>? cols)
        {
            if (_view.DataContext is not FilePickerAddRemoveColumnDialogViewModel viewModel)
            {
                return;
            }

            if (cols == null || cols.Count <= 0)
            {
                return;
            }

            foreach (var col in cols.OfType<FilePickerAddRemoveColumnDialogViewModel.Column>()
            .Select(item => viewModel.AvailableColumns.FirstOrDefault(c => c.ColumnId == item.ColumnId)).Where(col => col != null)
            .ToList())
            {
                viewModel.AvailableColumns.Remove(col);
            }
        }

        /// <summary>
        /// Same matching as the available list, but required columns are filtered out, so they can
        /// never leave the displayed list.
        /// </summary>
        private void View_RemoveItemFromConfiguredList(object? sender, List<object>? cols)
        {
            if (_view.DataContext is not FilePickerAddRemoveColumnDialogViewModel viewModel)
            {
                return;
            }

            if (cols == null || cols.Count <= 0)
            {
                return;
            }

            foreach (var col in cols.OfType<FilePickerAddRemoveColumnDialogViewModel.Column>()
           .Select(item => viewModel.DisplayedColumns.FirstOrDefault(c => c.ColumnId == item.ColumnId)).Where(col => col != null && !col.IsRequiredColumn)
           .ToList())
            {
                viewModel.DisplayedColumns.Remove(col);
            }
        }

        /// <summary>
        /// Adds matching non-required displayed columns to AvailableColumns without taking them out
        /// of DisplayedColumns. Only View_RemoveItemFromConfiguredList takes them out.
        /// </summary>
        private void View_AddColumnBackToAvailableList(object? sender, List<object>? e)
        {
            if (_view.DataContext is not FilePickerAddRemoveColumnDialogViewModel viewModel)
            {
                return;
            }

            if (e == null || e.Count <= 0)
            {
                return;
            }

            foreach (var col in e.OfType<FilePickerAddRemoveColumnDialogViewModel.Column>()
            .Select(item => viewModel.DisplayedColumns.FirstOrDefault(c => c.ColumnId == item.ColumnId)).Where(col => col != null && !col.IsRequiredColumn))
            {
                viewModel.AvailableColumns.Add(col);
            }
        }

        /// <summary>
        /// Appends matches to the end of DisplayedColumns without taking them out of
        /// AvailableColumns. Only View_RemoveItemFromAvailableList takes them out.
        /// </summary>
        private void View_AddColumnToConfigureList(object? sender, List<object>? cols)
        {
            if (_view.DataContext is not FilePickerAddRemoveColumnDialogViewModel viewModel)
            {
                return;
            }

            if (cols == null || cols.Count <= 0)
            {
                return;
            }

            foreach (var col in cols.OfType<FilePickerAddRemoveColumnDialogViewModel.Column>()
            .Select(item => viewModel.AvailableColumns.FirstOrDefault(c => c.ColumnId == item.ColumnId)).Where(col => col != null))
            {
                viewModel.DisplayedColumns.Add(col);
            }
        }

        /// <summary>
        /// Drops from AvailableColumns every column whose ID is also displayed, then makes the
        /// model the view's DataContext. The handlers depend on that DataContext being set.
        /// </summary>
        public void AddRemoveColumn(FilePickerAddRemoveColumnDialogViewModel filePickerAddRemoveColumnDialogViewModel)
        {
            // ToList snapshots the IDs first, so removing from AvailableColumns during the foreach
            // does not disturb the enumeration.
            var hs = filePickerAddRemoveColumnDialogViewModel.AvailableColumns.Select(a => a.ColumnId).ToList()
                   .Where(col => ItemExistsInList(filePickerAddRemoveColumnDialogViewModel.DisplayedColumns, col));

            foreach (var col in hs)
            {
                filePickerAddRemoveColumnDialogViewModel.AvailableColumns.Remove(
                    filePickerAddRemoveColumnDialogViewModel.AvailableColumns.FirstOrDefault(f => f.ColumnId == col));
            }
            _view.DataContext = filePickerAddRemoveColumnDialogViewModel;
        }

        /// <summary>
        /// A linear scan comparing ColumnId values.
        /// </summary>
        private static bool ItemExistsInList(ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> configuredListDisplayedColumns
            , WSProfileAttributeID col)
        {
            return configuredListDisplayedColumns.Any(ccl => ccl.ColumnId == col);
        }

        /// <summary>
        /// Clearing ResetClicked first keeps a reset from an earlier showing out of this session's
        /// save.
        /// </summary>
        public bool? ShowDialog(object? owner)
        {
            if (_view != null)
            {
                _view.ResetClicked = false;
            }

            return _view?.ShowDialog(owner);
        }

        /// <summary>
        /// The order matters: _oCurrent must be set before PopulateAllColumns reads it. The before
        /// snapshot is taken from the initial displayed list, and the after snapshot only once
        /// changes are saved.
        /// </summary>
        public void ShowDialogEx(IFilePickerContainer? oCurrent, IWWeldaVoServer serverInstance, object owner)
        {
            _oCurrent = oCurrent;

            var filepickerAddRemoveColumnViewModel = new FilePickerAddRemoveColumnDialogViewModel
            {
                ColumnsWidthConfiguration = FilePickerDataServiceBase.ReadColumnWidthSettingsByType(
                FilePickerDataServiceBase.DataGridToWSType(GridConfigurationId)
                )
            };
            PopulateAllColumns(filepickerAddRemoveColumnViewModel, true);
            filepickerAddRemoveColumnViewModel.SetUpSegmentColumnArray(GridConfigurationId,
                filepickerAddRemoveColumnViewModel.DisplayedColumns, filepickerAddRemoveColumnViewModel.SegmentColumnArrayBefore);
            AddRemoveColumn(filepickerAddRemoveColumnViewModel);
            ShowDialog(owner);
            // True only if the view raised SaveConfiguredChanges during this showing.
            if (DialogResult)
            {
                UpdateConfiguredLists(serverInstance, oCurrent, GetConfiguredColumns);
                filepickerAddRemoveColumnViewModel.SetUpSegmentColumnArray(GridConfigurationId,
                filepickerAddRemoveColumnViewModel.DisplayedColumns, filepickerAddRemoveColumnViewModel.SegmentColumnArrayAfter);

                // A zero-length width array, as set by reset, stores an empty width list for this
                // grid's type. A null array does not match the pattern.
                if (filepickerAddRemoveColumnViewModel.ColumnsWidthConfiguration is
                    {
                        Length: 0
                    })
                {
                    FilePickerDataServiceBase.WriteViewColumnWidthByType(
                        //reset col widths for grids.
                        FilePickerDataServiceBase.DataGridToWSType(GridConfigurationId), []);
                }

                // This return also skips the tracking and the clearing of lists below it.
                if (!filepickerAddRemoveColumnViewModel.DataGridColumnsChanged())
                {
                    return;
                }

                // Kept so that GetFilePickerAnalyticInfo can add them to the event Track sends on
                // the next line.
                _segmentColumnArrayAfter = filepickerAddRemoveColumnViewModel.SegmentColumnArrayAfter;
                _segmentColumnArrayBefore = filepickerAddRemoveColumnViewModel.SegmentColumnArrayBefore;
                Track("Grid Columns Updated");

            }
            else
            {
                Track("Grid Settings Cancelled");
            }

            // Empties the lists and selections and unhooks the model's own events. The presenter's
            // view subscriptions stay until Dispose.
            filepickerAddRemoveColumnViewModel.AvailableColumns.Clear();
            filepickerAddRemoveColumnViewModel.DisplayedColumns.Clear();
            filepickerAddRemoveColumnViewModel.SelectedAvailableColumns.Clear();
            filepickerAddRemoveColumnViewModel.SelectedDisplayedColumns.Clear();
            filepickerAddRemoveColumnViewModel.UnSubscribeEvents();
        }

        /// <summary>
        /// Set / Change All the Displayed Column names And Properties Of Columns which will be Displayed
        /// </summary>
        private ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column>
            FinalizeColumns(ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> columns,
            IFilePickerContainer? container)
        {
            // Every column gets the grid id before any early return, including when the container
            // is null.
            SetColumnGridConfigurationId(columns);

            if (container == null)
            {
                return columns;
            }

            // These container kinds keep the names as the settings service supplied them.
            if (container is IFilePickerMyMatters || container is IFilePickerRecentWorkSpaces
                || container is IFilePickerWorkSpace || container is CFilePickerClient || container is IFilePickerSearchWorkSpaces
                || container is IFilePickerWorkspaces || container is IFilePickerRecentFolders || container is IFilePickerBrowseFolders
                || container is IFilePickerWorkSpaceRootFolders || container is IFilePickerMyFavorites)
            {
                return columns;
            }

            // Renames the Column objects in place and returns the same collection it received.
            var totalList = columns;

            foreach (var element in totalList)
            {
                var cols = element;
                switch (cols.ColumnId)
                {
                    // The document name column is shown as subject for email containers, or when
                    // the container's view type is email.
                    case WSProfileAttributeID.WSPROFATTR_DOCNAME:
                        if (container is CFilePickerEMails ||
                        FilePickerDataServiceBase.GetViewType(container) == WSTypes.WST_Email)
                        {
                            cols.ColumnDisplayName = weldaVo.Common.Properties.LocalizableResources.NATIVE_FILE_PICKER_SUBJECT;
                        }
                        break;

                    // The name column becomes title for the document-style container kinds listed.
                    case WSProfileAttributeID.WSPROFATTR_NAME:
                        if (container is IFilePickerRecentDocuments || container is IFilePickerSearchDocuments
                            || container is IFilePickerFolder || container is IFilePickerDocuments)

                        {
                            cols.ColumnDisplayName = weldaVo.Common.Properties.LocalizableResources.NATIVE_FILE_PICKER_TITLE;
                        }
                        break;

                    // The client matter id column becomes id only in client containers.
                    case WSProfileAttributeID.WSPROFATTR_CLIENT_MATTER_ID:
                        if (container is IFilePickerRecentClients || container is IFilePickerBrowseClients)
                        {
                            cols.ColumnDisplayName = weldaVo.Common.Properties.LocalizableResources.NATIVE_FILE_PICKER_ID;
                        }
                        break;
                }
            }
            return columns;
        }

        /// <summary>
        /// SetColumnGridConfigurationId
        /// </summary>

        private void SetColumnGridConfigurationId(ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column>? columns)
        {
            // A null collection is ignored.
            if (columns == null)
            {
                return;
            }

            foreach (var cols in columns)
            {
                cols.GridConfigurationId = GridConfigurationId;
            }
        }

        /// <summary>
        /// Any exception, including one from CreateInstance, is written to debug output and
        /// swallowed. A failed save therefore does not reach ShowDialogEx, which goes on to track
        /// the update.
        /// </summary>
        private void UpdateConfiguredLists(IWWeldaVoServer serverInstance, IFilePickerContainer? oContainer, WSProfileAttributeID[] listIds)
        {
            try
            {
                var hFilePicker = CFilePickerGridColumns.CreateInstance(serverInstance);
                hFilePicker?.UpdateConfiguredFields(oContainer, listIds, ResetClicked);
            }
            catch (Exception x)
            {
                Debug.WriteLine(x);
            }
        }

        /// <summary>
        /// Mirrors the subscriptions made in the constructor.
        /// </summary>
        private void UnSubscribeEvents()
        {
            if (_view == null)
            {
                return;
            }

            _view.AddColumnToConfigureList -= View_AddColumnToConfigureList;
            _view.AddColumnBackToAvailableList -= View_AddColumnBackToAvailableList;
            _view.RemoveItemFromAvailableList -= View_RemoveItemFromAvailableList;
            _view.RemoveItemFromConfiguredList -= View_RemoveItemFromConfiguredList;
            _view.MoveUpDisplayedItem -= View_MoveUpDisplayedItem;
            _view.MoveDownDisplayedItem -= View_MoveDownDisplayedItem;
            _view.MoveToTopDisplayedItem -= View_MoveToTopDisplayedItem;
            _view.MoveToBottomDisplayedItem -= View_MoveToBottomDisplayedItem;
            _view.ResetToDefaultConfiguredList -= View_ResetToDefaultConfiguredList;
            _view.SaveConfiguredChanges -= View_SaveConfiguredChanges;
            _view.UpdateListOnDragDrop -= View_UpdateListOnDragDrop;
        }

        /// <summary>
        /// Snapshots from the last save that changed the columns, and null until then.
        /// </summary>
        private List<SegmentGridColumnModel>? _segmentColumnArrayBefore;
        private List<SegmentGridColumnModel>? _segmentColumnArrayAfter;

        /// <summary>
        /// The key "activeView " keeps its trailing space as written. Only the "Grid Columns
        /// Updated" event gets the before and after arrays merged in.
        /// </summary>
        public Dictionary<string, object>? GetFilePickerAnalyticInfo(string eventId)
        {
            var columnList = FilePickerSegmentHandler.GetActiveView();
            var columnSegmentAnalytic = new Dictionary<string, object>
            {
                {"activeView ", columnList }
            };
            if (eventId == "Grid Columns Updated")
            {
                return FilePickerPresenterCommon.MergeDictionaries(columnSegmentAnalytic,
                new Dictionary<string, object>
                    {
                        { "columnArrayBefore", _segmentColumnArrayBefore! },
                        { "columnArrayAfter", _segmentColumnArrayAfter! }
                    });
            }
            return columnSegmentAnalytic;
        }

        /// <summary>
        /// Each call builds a fresh payload for the event id it is given.
        /// </summary>
        public void Track(string eventId)
        {
            FilePickerSegmentHandler.SendDataToSegment(eventId, GetFilePickerAnalyticInfo(eventId));
        }

        /// <summary>
        /// Only unhooks view events, and only when called with true, because there is nothing
        /// unmanaged to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            UnSubscribeEvents();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A replaceable factory. By default it calls the private constructor, and it can be
        /// swapped to supply a different presenter.
        /// </summary>
        public static Func<IFilePickerAddRemoveColumnDialogView, IWWeldaVoServer, IFilePickerAddRemoveColumnDialogPresenter>
    CreateInstance { get; set; } = (view, server) => new FilePickerAddRemoveColumnDialogPresenter(view, server);
    }
}
