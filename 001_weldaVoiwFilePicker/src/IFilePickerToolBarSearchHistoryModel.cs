/*
 * Entry in the toolbar search history. It wraps a search data model and exposes text, source type,
 * search type and event id as read-only values. The image is written as a URL and read as an
 * object.
 */
using System.Windows;
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerToolBarSearchHistoryModel
    {
        string ImageSourceUrl { set; }
        object ImageSource { get; }
        string Value { get; set; }
        string DisplayText { get; }
        string SearchText { get; }
        IFilePickerToolBarSearchDataModel SearchDataModel { get; set; }
        SearchFromType SearchFromType { get; }
        weldaVo.iwFilePicker.SearchPanel.SearchType SearchType { get; }
        string SearchEventId { get; }
        int ClickedIndex { get; set; }
    }
}
