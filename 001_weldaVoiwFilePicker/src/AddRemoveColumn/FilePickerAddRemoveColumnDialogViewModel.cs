/*
 * Backs a dialog where columns are moved between an available list and a displayed list. Each list
 * sits behind a default ICollectionView that keeps only columns whose ColumnDisplayName contains
 * that list's own search term, ignoring case. The available view is also sorted by name, while the
 * displayed view keeps list order. Changes to the two selection collections and to the two views
 * run handlers that raise PropertyChanged for the derived selection, move and count properties, so
 * bindings read them again. SetUpSegmentColumnArray fills the snapshot lists that
 * DataGridColumnsChanged compares, and UnSubscribeEvents detaches every handler and filter the
 * constructor wired.
 */
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace weldaVo.iwFilePicker.AddRemoveColumn
{
  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
  public class FilePickerAddRemoveColumnDialogViewModel : BindableSource
  {
    /// <summary>
    /// Get-only and created here, so it is never null and must be changed in place. Every add or
    /// remove raises IsAvailableColumnSelected through the handler wired in the constructor.
    /// </summary>
    public ObservableCollection<Column> SelectedAvailableColumns { get; } = new ObservableCollection<Column>();
    public ObservableCollection<Column> SelectedDisplayedColumns { get; } = new ObservableCollection<Column>();
    public ObservableCollection<Column> AvailableColumns { get; } = new ObservableCollection<Column>();
    public ObservableCollection<Column> DisplayedColumns { get; } = new ObservableCollection<Column>();

    public string[] ColumnsWidthConfiguration { get; set; }

    private string _availableColumnsSearchTerm;
    public string AvailableColumnsSearchTerm
    {
      get { return _availableColumnsSearchTerm; }
      set
      {
        // Skips work when the term is unchanged. Null and empty count as different here, so going
        // from null to empty still refreshes, even though both match every column.
        if (_availableColumnsSearchTerm == value)
          return;

        _availableColumnsSearchTerm = value;

        OnPropertyChanged(nameof(AvailableColumnsSearchTerm));
        // Refresh runs the filter again over every item, and the count is raised afterwards so it
        // reads the new set. With Author and Size listed and the term au, AvailableColumnCount
        // becomes 1.
        FilteredAvailableColumns.Refresh();
        OnPropertyChanged(nameof(AvailableColumnCount));
      }
    }

    private string _displayedColumnsSearchTerm;
    public string DisplayedColumnsSearchTerm
    {
      get { return _displayedColumnsSearchTerm; }
      set
      {
        if (_displayedColumnsSearchTerm == value)
          return;

        _displayedColumnsSearchTerm = value;

        OnPropertyChanged(nameof(DisplayedColumnsSearchTerm));
        FilteredDisplayedColumns.Refresh();
        OnPropertyChanged(nameof(DisplayedColumnCount));
      }
    }

    public bool IsAvailableColumnSelected
    {
      get { return SelectedAvailableColumns != null && SelectedAvailableColumns.Count > 0; }
    }

    public bool IsDisplayedColumnSelected
    {
      get { return SelectedDisplayedColumns != null && SelectedDisplayedColumns.Count > 0; }
    }

    public bool IsSelectedDisplayedColumnNotRequired
    {
      // False when nothing is selected or when any selected column has IsRequiredColumn set.
      // Selecting a required column together with any other column gives false.
      get { return IsDisplayedColumnSelected && !SelectedDisplayedColumns.Any(c => c.IsRequiredColumn == true); }
    }

    public bool CanMoveDisplayedColumnUp
    {
      get { return IsDisplayedColumnSelected && DisplayedColumns.Count > 1 && SelectedDisplayedColumns.Count == 1 && DisplayedColumns.IndexOf(SelectedDisplayedColumns[0]) > 0; }
    }

    public bool CanMoveDisplayedColumnDown
    {
      // Compares an index in the full DisplayedColumns list with DisplayedColumnCount, which is
      // the filtered count. With no search term the two agree, so four columns with the selection
      // at index 2 give 2 < 3, which is true, while index 3 gives false.
      get { return IsDisplayedColumnSelected && DisplayedColumns.Count > 1 && SelectedDisplayedColumns.Count == 1 && DisplayedColumns.IndexOf(SelectedDisplayedColumns[0]) < DisplayedColumnCount - 1; }
    }

    public int AvailableColumnCount
    {
      get { return FilteredAvailableColumns.Cast<object>().Count(); }
    }

    public int DisplayedColumnCount
    {
      get { return FilteredDisplayedColumns.Cast<object>().Count(); }
    }

    public ICollectionView FilteredAvailableColumns { get; }
    public ICollectionView FilteredDisplayedColumns { get; }

    //adding segmentGridColumnModels to store columns options before and after changing
    public List<SegmentGridColumnModel> SegmentColumnArrayBefore { get; set; } = new List<SegmentGridColumnModel>();
    public List<SegmentGridColumnModel> SegmentColumnArrayAfter { get; set; } = new List<SegmentGridColumnModel>();

    public FilePickerAddRemoveColumnDialogViewModel()
    {
      SelectedAvailableColumns.CollectionChanged += SelectedAvailableColumns_CollectionChanged;
      SelectedDisplayedColumns.CollectionChanged += SelectedDisplayedColumns_CollectionChanged;


      FilteredAvailableColumns = CollectionViewSource.GetDefaultView(AvailableColumns);
      FilteredAvailableColumns.Filter = FilteredAvailableColumns_Filter;
      FilteredAvailableColumns.SortDescriptions.Add(new SortDescription(nameof(Column.ColumnDisplayName), ListSortDirection.Ascending));
      FilteredAvailableColumns.CollectionChanged += FilteredAvailableColumns_CollectionChanged;

      FilteredDisplayedColumns = CollectionViewSource.GetDefaultView(DisplayedColumns);
      FilteredDisplayedColumns.Filter = FilteredDisplayedColumns_Filter;
      FilteredDisplayedColumns.CollectionChanged += FilteredDisplayedColumns_CollectionChanged;
    }
    /// <summary>
    /// Clears the given list and, when gridConfigruationId is non-empty, refills it in column order
    /// with one SegmentGridColumnModel per column whose IsInWorkOptionsData returns true. The list
    /// is filled in place, so callers pass an existing list such as SegmentColumnArrayBefore; a
    /// null argument is replaced by a local list that is lost on return. An empty id leaves the
    /// list empty.
    /// </summary>
    public void SetUpSegmentColumnArray(string gridConfigruationId, ObservableCollection<Column> dataGridColumns, List<SegmentGridColumnModel> segmentGridColumns)
    {
      if (segmentGridColumns == null)
      {
        segmentGridColumns = new List<SegmentGridColumnModel>();
      }
      segmentGridColumns.Clear();
      if (!string.IsNullOrEmpty(gridConfigruationId))
      {
        var tempSegmentGridColumns = dataGridColumns.Select(column => new SegmentGridColumnModel(column, gridConfigruationId)).Where(segmentGridColumnModel => segmentGridColumnModel.IsInWorkOptionsData());
        segmentGridColumns.AddRange(tempSegmentGridColumns);
      }
    }
    public bool DataGridColumnsChanged()
    {
      // Sensitive to order. Differing counts short-circuit before the indexer, so After is never
      // read past its end. With equal counts, Before [a, b] against After [b, a] gives true, and
      // the same order gives false.
      return (SegmentColumnArrayBefore.Count != SegmentColumnArrayAfter.Count) || SegmentColumnArrayBefore.Where((t, i) => SegmentColumnArrayAfter[i].columnId != t.columnId).Any();
    }
    private void RefreshItemActionStates()
    {
      OnPropertyChanged(nameof(IsDisplayedColumnSelected));
      OnPropertyChanged(nameof(IsSelectedDisplayedColumnNotRequired));
      OnPropertyChanged(nameof(CanMoveDisplayedColumnUp));
      OnPropertyChanged(nameof(CanMoveDisplayedColumnDown));
    }

    #region Filters

    private static bool FilterColumns(Column column, string searchTerm)
    {
      // A null or empty term matches every column. Otherwise it is a substring test on the
      // lower-cased texts, so doc matches Document Number. A null ColumnDisplayName with a
      // non-empty term throws NullReferenceException.
      return (string.IsNullOrEmpty(searchTerm) == true) || column.ColumnDisplayName.ToLowerInvariant().Contains(searchTerm.ToLowerInvariant());
    }

    #endregion

    #region Event Handlers

    private void SelectedAvailableColumns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
    {
      OnPropertyChanged(nameof(IsAvailableColumnSelected));
    }

    private void SelectedDisplayedColumns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
    {
      RefreshItemActionStates();
    }

    private bool FilteredAvailableColumns_Filter(object o)
    {
      return FilterColumns((Column)o, AvailableColumnsSearchTerm);
    }

    private void FilteredAvailableColumns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
    {
      OnPropertyChanged(nameof(AvailableColumnCount));
    }

    private bool FilteredDisplayedColumns_Filter(object o)
    {
      return FilterColumns((Column)o, DisplayedColumnsSearchTerm);
    }

    private void FilteredDisplayedColumns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
    {
      OnPropertyChanged(nameof(DisplayedColumnCount));
      RefreshItemActionStates();
    }
    /// <summary>
    /// Detaches the four CollectionChanged handlers and removes both filter delegates. With its
    /// only delegate removed, each Filter becomes null, so the views then pass every item until a
    /// filter is set again.
    /// </summary>
    public void UnSubscribeEvents()
    {
      SelectedAvailableColumns.CollectionChanged -= SelectedAvailableColumns_CollectionChanged;
      SelectedDisplayedColumns.CollectionChanged -= SelectedDisplayedColumns_CollectionChanged;

      FilteredAvailableColumns.CollectionChanged -= FilteredAvailableColumns_CollectionChanged;
      FilteredAvailableColumns.Filter -= FilteredAvailableColumns_Filter;

      FilteredDisplayedColumns.CollectionChanged -= FilteredDisplayedColumns_CollectionChanged;
      FilteredDisplayedColumns.Filter -= FilteredDisplayedColumns_Filter;
    }
    #endregion
    public class Column
    {
      public weldaVo.IWInterfaces.WSProfileAttributeID ColumnId { get; set; }
      public string ColumnDisplayName { get; set; }
      public string ColumnValue { get; set; }
      public int NewIndex { get; set; }
      public int CurrentIndex { get; set; }
      public bool IsRequiredColumn { get; set; }
      public int ColumnOrder { get; set; }
      public string GridConfigurationId { get; set; }
      public string CaptionId
      {
        get
        {
          // Each read builds a new WCaptionInfos and a new SegmentGridColumnModel and looks the
          // caption up twice. The result is the model's columnId, a pipe, and then either the id
          // from WCaptionInfo.GetIDByEnumID or NotAvailable followed by a comma.
          var captionInfo = new weldaVo.iwObjects.WCaptionInfos();
          var segmentGridColumn = new weldaVo.iwFilePicker.Common.SegmentGridColumnModel(
            new FilePickerDataGridColumnModel() { ColumnId = ColumnId.ToString() }, GridConfigurationId);

          //In Server Selection screen, server name and database name doesn't have caption id, it will return null
          return captionInfo.GetCaptionId(ColumnId) != null
            ? segmentGridColumn.columnId + "|" + weldaVo.iwObjects.WCaptionInfo.GetIDByEnumID((weldaVo.IWInterfaces.IWEnumCaptionID)captionInfo.GetCaptionId(ColumnId))
            : segmentGridColumn.columnId + "|NotAvailable,";
        }
      }
    }
  }
}
