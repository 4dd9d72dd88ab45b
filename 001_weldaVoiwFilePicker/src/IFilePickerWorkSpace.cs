/*
 * A workspace is a container, item, filter and advanced search filter at once, and adds an id,
 * client, matter and search item.
 */
using weldaVo.iwFilePicker.SearchPanel;
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerWorkSpace: IFilePickerContainer, IFilePickerItem, IFilePickerFilter, IFilePickerAdvancedSearchFilter
    {
        string ID { get; set; }
        string Client { get; set; }
        string Matter { get; set; }
        SearchItem SearchItem { get; set; }
    }
}
