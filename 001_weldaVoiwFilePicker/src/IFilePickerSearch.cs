/*
 * Exposes a read-only SearchItem from the SearchPanel namespace.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerSearch
    {
        global::weldaVo.iwFilePicker.SearchPanel.SearchItem SearchItem { get; }
    }
}
