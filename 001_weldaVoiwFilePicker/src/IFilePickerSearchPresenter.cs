/*
 * Raises Switch with a SearchType and DoSearch with a SearchItem.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    using global::weldaVo.iwFilePicker.SearchPanel;

    public interface IFilePickerSearchPresenter
    {
        event EventHandler<SearchType> Switch;
        event EventHandler<SearchItem> DoSearch;
    }
}
