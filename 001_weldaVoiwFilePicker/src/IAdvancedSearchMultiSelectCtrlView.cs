/*
 * Contract for a multi-select search control view: a data context the host sets, events carrying a
 * bool, a string, an IAdvancedSearchMultiSelectWndwView or no payload, an integer selected index,
 * and two commands, one clearing combo box text and one setting initial focus.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    public interface IAdvancedSearchMultiSelectCtrlView
    {
        object ViewDataContext { get; set; }

        event EventHandler<bool> ViewContainsCheckedChanged;

        event EventHandler<string> ViewSearchTextChanged;

        event EventHandler<bool> ViewSelectValuesButtonClicked;

        event EventHandler MultiSelectWindowLoaded;

        /// <summary>
        /// Unlike the bool-carrying ViewSelectValuesButtonClicked, this event hands listeners an
        /// IAdvancedSearchMultiSelectWndwView, whose search text, contains-check, loaded and closed
        /// events they can then subscribe to.
        /// </summary>
        event EventHandler<IAdvancedSearchMultiSelectWndwView> SelectValuesButtonClicked;

        event EventHandler MultiSelectWindowClosed;

        event EventHandler IsweldaVoComboBoxTextChanged;

        event EventHandler IsweldaVoComboBoxSelectionChanged;

        event EventHandler<object> IsweldaVoComboBoxGotFocus;

        event EventHandler MultiSelectLoaded;

        int SelectedIndex { get; set; }

        void ClearIsweldaVoComboBoxText();

        void SetInitialFocus();
    }
}
