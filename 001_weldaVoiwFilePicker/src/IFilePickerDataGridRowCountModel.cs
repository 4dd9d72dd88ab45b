/*
 * Row count state for the grid: the integer count, its display text, a load-more click flag and
 * the load-more button Visibility.
 */
namespace weldaVo.iwFilePicker
{
    using System.Windows;

    public interface IFilePickerDataGridRowCountModel
    {
        int RowCount { get; set; }

        string RowCountText { get; set; }

        bool LoadMoreClicked { get; set; }

        Visibility LoadMoreButtonVisibility { get; set; }
    }
}
