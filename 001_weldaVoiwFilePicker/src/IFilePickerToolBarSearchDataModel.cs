/*
 * Search request data from the toolbar: source type, text, history flag, the chosen search type
 * model and a read-only SearchItem.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerToolBarSearchDataModel
    {
        SearchFromType SearchFromType { get; set; }
        string SearchText { get; set; }
        weldaVo.iwFilePicker.SearchPanel.SearchItem SearchItem { get; }
        IFilePickerToolBarSearchByTypeModel SearchByTypeModel { get; set; }
        bool FromSearchHistory { get; set; }
    }
}
