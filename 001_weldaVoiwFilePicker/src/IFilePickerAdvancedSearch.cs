/*
 * Read-only advanced search info and search item, plus a settable integer SearchRefinements and a
 * string event id.
 */
namespace weldaVo.iwFilePicker
{
    using weldaVo.iwFilePicker.SearchPanel;

    public interface IFilePickerAdvancedSearch
    {
        IFilePickerAdvancedSearchInfo AdvancedSearchInfo { get; }

        SearchItem SearchItem { get; }

        int SearchRefinements { get; set; }

        string SearchEventId { get; set; }
    }
}
