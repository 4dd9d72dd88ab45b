/*
 * Describes the search view, which raises events to add, remove or clear history and to switch the
 * search.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    public interface IFilePickerSearchView : IFilePickerCtrl
    {
        event EventHandler<object> OnAddHistory;
        event EventHandler<object> OnRemoveHistory;
        event EventHandler OnClearHistory;
        event EventHandler OnSearchSwitch;
    }
}
