/*
 * Carries a grid's row-count display state: the count, its text, the load-more button visibility
 * and whether load more was clicked. RowCount starts at -1.
 */
using System.Windows;

namespace weldaVo.iwFilePicker.DataGrid.Models
{
    public class FilePickerDataGridRowCountModel : IFilePickerDataGridRowCountModel
    {
        public int RowCount { get; set; } = -1;
        public bool LoadMoreClicked { get; set; }
        public Visibility LoadMoreButtonVisibility { get; set; }
        public string RowCountText { get; set; }

        public FilePickerDataGridRowCountModel()
        {
        }
    }
}
