/*
 * Plain holder pairing a search type with its keyword, label and localized keyword; the
 * constructor starts IsDefault as false.
 */
using weldaVo.iwFilePicker.SearchPanel;

namespace weldaVo.iwFilePicker.ToolBar.Models
{
    public class FilePickerToolBarSearchTypeKeyWordModel : IFilePickerToolBarSearchTypeKeyWordModel
    {
        public FilePickerToolBarSearchTypeKeyWordModel()
        {
            IsDefault = false;
        }

        public SearchType SearchType { get; set; }
        public string KeyWord { get; set; }
        public string Label { get; set; }
        public bool IsDefault { get; set; }
        public string KeyWordLocalized { get; set; }
    }
}
