/*
 * Code-behind for the result grid: it holds the rows in an observable collection, builds the
 * columns from the grid view model and turns grid input into events for the presenter. Double
 * click and Enter both raise Open with the row's item. Column moves raise a tracking event with
 * the start and end positions, followed by the new column list. Width changes are found by
 * comparing against a stored snapshot when the mouse button is released.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using weldaVo.iwFilePicker.DataService;

namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// The picker's result grid: one row per item of the current container (CDataGridObject),
    /// with the columns the grid view model builds for the container's kind of grid. It reports
    /// opening a row (double click or Enter), selection, sorting, column moves and column
    /// widths to its presenter.
    /// </summary>
    public partial class FilePickerDataGrid : UserControl, IFilePickerGridView
    {
        /// <summary>
        /// SetUpGridColumns may replace this collection, so GetItems and ItemsSource always refer
        /// to the one currently shown.
        /// </summary>
        private ObservableCollection<CDataGridObject> _items = new ObservableCollection<CDataGridObject>();
        /// <summary>
        /// Written when a drag starts and read when it ends, so the tracking event has both
        /// positions.
        /// </summary>
        private int _reorderStartPosition;
        /// <summary>
        /// The widths after the last column rebuild or the last reported resize; a release is
        /// compared against this.
        /// </summary>
        private double[] _columnWidths = Array.Empty<double>();

        public FilePickerDataGrid()
        {
            InitializeComponent();
            // The constructor binds the empty collection, so the grid is bound before any setup
            // runs.
            PartGrid.ItemsSource = _items;
        }

        public event Action<object> Open;

        public event EventHandler<ObservableCollection<DataGridColumn>> ColumnReordered;

        public event EventHandler SelectionChanged;

        public event EventHandler<DataGridSortingEventArgs> ColumnSorted;

        public event EventHandler<ColumnTrackReorderEventArgs> ColumnTrackReordered;

        public event EventHandler<ObservableCollection<DataGridColumn>> ColumnSizeChanged;

        public IFilePickerSpinner Spinner => PartSpinner;

        /// <summary>The kind of grid of the current container ("Documents", "Workspaces", ...), which selects its columns.</summary>
        public string GridConfigurationId { get; private set; } = string.Empty;

        public int SelectedItemsCount => PartGrid.SelectedItems.Count;

        public IList SelectedItems => PartGrid.SelectedItems;

        public object SelectedItem
        {
            get => PartGrid.SelectedItem;
            set => PartGrid.SelectedItem = value;
        }

        public int SelectedIndex
        {
            get => PartGrid.SelectedIndex;
            set => PartGrid.SelectedIndex = value;
        }

        public object ViewDataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        public bool SuspendCellFocus { get; set; }

        public void ScrollIntoView(object item)
        {
            PartGrid.ScrollIntoView(item);
        }

        public void SetFocus(object item)
        {
            // While SuspendCellFocus is set, focus requests are ignored entirely, without
            // scrolling.
            if (SuspendCellFocus || item == null)
            {
                return;
            }

            // Scrolling first creates the row container; a row that is not realized has none, and
            // then nothing is focused.
            PartGrid.ScrollIntoView(item);
            (PartGrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow)?.Focus();
        }

        public void AddColumn(IFilePickerGridColumn oField)
        {
            // The cell binding path is the field name, so it must match a property of the row
            // objects.
            PartGrid.Columns.Add(new DataGridTextColumn { Header = oField.Header, Binding = new Binding(oField.Name) });
        }

        public void AddItems(ObservableCollection<CDataGridObject> oItems)
        {
            // Items are added one by one to the existing collection, so the grid stays bound to it
            // and only new rows are appended.
            foreach (CDataGridObject item in oItems)
            {
                _items.Add(item);
            }
        }

        public void ClearColumns()
        {
            PartGrid.Columns.Clear();
        }

        public void ClearItems()
        {
            _items.Clear();
        }

        public ObservableCollection<CDataGridObject> GetItems() => _items;

        public void SetUpGridColumns(IFilePickerContainer container, IFilePickerDataGridViewModel gridViewModel, IEnumerable dataGridData)
        {
            GridConfigurationId = ColumnSettingsService.GetContainerType(container);
            SetColumns(gridViewModel.GetDataGridColumns(GridConfigurationId, dataGridData, this));
            // An ObservableCollection<CDataGridObject> is used as it is, shared with the caller;
            // any other sequence is copied, and Cast throws if an element is not a
            // CDataGridObject.
            _items = dataGridData as ObservableCollection<CDataGridObject> ?? new ObservableCollection<CDataGridObject>(dataGridData.Cast<CDataGridObject>());
            // The binding is renewed because _items may now be a different collection.
            PartGrid.ItemsSource = _items;
        }

        public void UpdateGridColumns(string gridConfigurationId, IFilePickerContainer container, IFilePickerDataGridViewModel gridViewModel)
        {
            GridConfigurationId = gridConfigurationId;
            // Only the columns change; the rows shown now are passed to the view model.
            SetColumns(gridViewModel.GetDataGridColumns(gridConfigurationId, _items, this));
        }

        private void SetColumns(ObservableCollection<DataGridColumn> columns)
        {
            PartGrid.Columns.Clear();
            foreach (DataGridColumn column in columns)
            {
                PartGrid.Columns.Add(column);
            }

            // The snapshot is taken after the columns are rebuilt, so the new column set alone is
            // not reported as a resize.
            _columnWidths = ColumnWidths();
        }

        private double[] ColumnWidths() => PartGrid.Columns.Select(column => column.Width.DisplayValue).ToArray();

        private void OnGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to its row; double clicks on headers or empty
            // space find no row and raise nothing.
            if ((e.OriginalSource as DependencyObject) is { } source && ItemsControl.ContainerFromElement(PartGrid, source) is DataGridRow row)
            {
                Open?.Invoke(row.Item);
            }
        }

        private void OnGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && PartGrid.SelectedItem != null)
            {
                // Marked handled so the grid's own Enter handling does not run, and Enter only
                // opens the selected item.
                e.Handled = true;
                Open?.Invoke(PartGrid.SelectedItem);
            }
        }

        private void OnGridSorting(object sender, DataGridSortingEventArgs e)
        {
            ColumnSorted?.Invoke(this, e);
        }

        private void OnGridColumnReordering(object sender, DataGridColumnReorderingEventArgs e)
        {
            // The display index before the move; OnGridColumnReordered reads it as the start
            // position.
            _reorderStartPosition = e.Column.DisplayIndex;
        }

        private void OnGridColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // For a column dragged from index 1 to index 3 of 5, the start position is 1, the end
            // position 3 and the column count 5.
            ColumnTrackReordered?.Invoke(this, new ColumnTrackReorderEventArgs
            {
                ColumnName = e.Column.Header?.ToString(),
                NumColumns = PartGrid.Columns.Count,
                ColumnStartPosition = _reorderStartPosition,
                ColumnEndPosition = e.Column.DisplayIndex
            });
            ColumnReordered?.Invoke(this, PartGrid.Columns);
        }

        /// <summary>A resize ends with the mouse button going up: the widths are reported when one of them changed.</summary>
        private void OnGridPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            double[] widths = ColumnWidths();
            // For example, widths {100, 180} against a snapshot of {100, 200} are reported once; a
            // plain click leaves them equal and raises nothing.
            if (!widths.SequenceEqual(_columnWidths))
            {
                _columnWidths = widths;
                ColumnSizeChanged?.Invoke(this, PartGrid.Columns);
            }
        }
    }
}
