/*
 * Links a SearchType to a keyword, with a label, a localized keyword and a default flag.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerToolBarSearchTypeKeyWordModel
    {
        weldaVo.iwFilePicker.SearchPanel.SearchType SearchType { get; set; }
        string KeyWord { get; set; }
        string Label { get; set; }
        bool IsDefault { get; set; }
        string KeyWordLocalized { get; set; }
    }
}
