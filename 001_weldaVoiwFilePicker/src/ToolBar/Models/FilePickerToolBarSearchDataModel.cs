/*
 * Carries one search request's text, origin, chosen type and history flag. SearchItem is built new
 * on each read from the chosen type and the text, and is null when no type model is set.
 */
using weldaVo.iwFilePicker.SearchPanel;

namespace weldaVo.iwFilePicker.ToolBar.Models
{
    public class FilePickerToolBarSearchDataModel : IFilePickerToolBarSearchDataModel
    {
        public SearchFromType SearchFromType { get; set; }
        public string SearchText { get; set; }
        public IFilePickerToolBarSearchByTypeModel SearchByTypeModel { get; set; }

        public SearchItem SearchItem
        {
            get
            {
                if (SearchByTypeModel != null)
                    return new SearchItem(SearchByTypeModel.Value, SearchText);
                return null;
            }
        }

        public bool FromSearchHistory { get; set; }
    }
}
