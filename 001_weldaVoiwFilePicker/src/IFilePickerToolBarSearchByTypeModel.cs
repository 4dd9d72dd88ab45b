/*
 * A selectable search type: a SearchType value, display text, and an image written as a URL and
 * read as an object.
 */
using System.Windows;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerToolBarSearchByTypeModel
    {
        string ImageSourceUrl { set; }
        object ImageSource { get; }
        weldaVo.iwFilePicker.SearchPanel.SearchType Value { get; set; }
        string DisplayText { get; set; }
    }
}
