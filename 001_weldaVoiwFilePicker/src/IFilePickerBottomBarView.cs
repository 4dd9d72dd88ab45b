/*
 * View contract for the bottom bar. Callers set its data context, error text and flags for two
 * editors and the server connection Visibility, read two label texts, and call two methods that
 * style and filter the open/save drop-down button. The view reports user actions through
 * RoutedEventHandler events for load, selection, text, check and date changes and button clicks,
 * plus one plain Action event for a chosen open option.
 */
namespace weldaVo.iwFilePicker
{
    using System;
    using System.Windows;
    using weldaVo.Work.Tools;

    public interface IFilePickerBottomBarView
    {
        object ViewDataContext { get; set; }

        /// <summary>
        /// Error text and flag for the title text box; the plain WeldaVo pair serves the other
        /// editor.
        /// </summary>
        string WeldaVoTextBoxErrorText { get; set; }

        bool WeldaVoTextBoxHasError { get; set; }

        string WeldaVoErrorText { get; set; }

        bool WeldaVoHasError { get; set; }

        Visibility ServerConnectionVisibility { get; set; }

        string DocTitleLabelText { get; }

        string FileTypeLabelText { get; }

        /// <summary>
        /// Takes a style resource key and an enabled flag together, so one call changes both.
        /// </summary>
        void SetOpenSaveDropDownButton(string styleKey, bool isEnabled);

        /// <summary>
        /// Takes a WPickerData.WAction, the type the presenter uses for DefaultAction and
        /// ActionSelected.
        /// </summary>
        void SetOpenButtonDropDownFilter(WPickerData.WAction wAction);

        event RoutedEventHandler BottomBar_Loaded;

        event RoutedEventHandler BottomBar_FileTypeSelectionChanged;

        event RoutedEventHandler BottomBar_ServerSelectionChanged;

        event RoutedEventHandler BottomBar_OpenPropertiesClicked;

        event RoutedEventHandler BottomBar_OpenSaveClicked;

        event RoutedEventHandler BottomBar_CancelClicked;

        event RoutedEventHandler BottomBar_weldaVoComboBoxSelectionChanged;

        event RoutedEventHandler BottomBar_weldaVoComboBoxweldaVoTextChanged;

        event RoutedEventHandler BottomBar_weldaVoTextBoxTextChanged;

        event RoutedEventHandler BottomBar_TextBoxTextChanged;

        event RoutedEventHandler BottomBar_weldaVoCheckBoxChecked;

        event RoutedEventHandler BottomBar_weldaVoCheckBoxUnChecked;

        event RoutedEventHandler BottomBar_DatePickerSelectedDateChanged;

        event RoutedEventHandler BottomBar_weldaVoComboBoxDropDownClosed;

        /// <summary>
        /// Uses Action&lt;IFilePickerBottomBarOpenOptionModel&gt; instead of a RoutedEventHandler,
        /// so handlers receive the chosen option directly with no sender or event args.
        /// </summary>
        event Action<IFilePickerBottomBarOpenOptionModel> OpenOptionSelected;

        event RoutedEventHandler BottomBar_weldaVoComboBoxGotFocus;
    }
}
