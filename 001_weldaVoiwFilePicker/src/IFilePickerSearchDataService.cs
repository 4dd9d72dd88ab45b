/*
 * Exposes a read-only FilePickerSearchViewModel.
 */
namespace weldaVo.iwFilePicker
{
    using global::weldaVo.iwFilePicker.SearchPanel;

    public interface IFilePickerSearchDataService
    {
        FilePickerSearchViewModel SearchViewModel { get; }
    }
}
