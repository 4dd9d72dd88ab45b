/*
 * Describes the grid view that the presenter drives. It exposes a spinner, selection state and a
 * data context. It raises events for opening, focus, selection changes, and column reordering,
 * sorting and resizing. It takes columns and CDataGridObject items from the presenter.
 */
namespace weldaVo.iwFilePicker
{
    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;

    public interface IFilePickerGridView
    {
        IFilePickerSpinner Spinner { get; }

        string GridConfigurationId { get; }

        int SelectedItemsCount { get; }

        /// <summary>
        /// SelectedItems is a non-generic IList, so callers must cast its entries;
        /// SelectedItemsCount gives its size.
        /// </summary>
        IList SelectedItems { get; }
        
        object SelectedItem { get; set; }

        int SelectedIndex { get; set; }

        object ViewDataContext { get; set; }

        /// <summary>
        /// Open is an Action&lt;object&gt; rather than an EventHandler, so handlers receive only
        /// the item and no sender.
        /// </summary>
        event Action<object> Open;

        event RoutedEventHandler GotFocus;

        /// <summary>
        /// Reorder and resize report the full column collection, while sorting uses
        /// DataGridSortingEventArgs.
        /// </summary>
        event EventHandler<ObservableCollection<DataGridColumn>> ColumnReordered;

        event EventHandler SelectionChanged;

        event EventHandler<DataGridSortingEventArgs> ColumnSorted;

        event EventHandler<ColumnTrackReorderEventArgs> ColumnTrackReordered;

        event EventHandler<ObservableCollection<DataGridColumn>> ColumnSizeChanged;

        bool SuspendCellFocus { get; set; }

        void ScrollIntoView(object item);

        void SetFocus(object item);

        void AddColumn(IFilePickerGridColumn oField);

        /// <summary>
        /// Items arrive as an ObservableCollection, the same type that GetItems returns.
        /// </summary>
        void AddItems(ObservableCollection<CDataGridObject> oItems);

        void ClearColumns();

        void ClearItems();

        ObservableCollection<CDataGridObject> GetItems();

        /// <summary>
        /// Takes the grid data as a non-generic IEnumerable, together with the container and the
        /// view model.
        /// </summary>
        void SetUpGridColumns(IFilePickerContainer container, IFilePickerDataGridViewModel gridViewModel, IEnumerable dataGridData);

        void UpdateGridColumns(string gridConfigurationId, IFilePickerContainer container, IFilePickerDataGridViewModel gridViewModel);
    }
}
