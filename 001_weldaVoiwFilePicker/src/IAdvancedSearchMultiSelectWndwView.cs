/*
 * View contract for the multi-select window: a data context, a spinner view, a read-only cancel
 * flag, search text and contains-check events, loaded and closed events, and a method that sets up
 * the selected item.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    public interface IAdvancedSearchMultiSelectWndwView
    {
        object ViewDataContext { get; set; }

        IFilePickerSpinner SpinnerView { get; }

        bool DialogCanceled { get; }

        event EventHandler<string> SearchTextChanged;

        event EventHandler<bool> ContainsCheckChanged;

        event EventHandler MultiSelectWindowLoaded;

        event EventHandler MultiSelectWindowClosed;

        void SetUpSelectedItem();
    }
}
