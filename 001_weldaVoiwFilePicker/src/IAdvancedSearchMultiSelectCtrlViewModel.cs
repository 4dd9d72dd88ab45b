/*
 * State a multi-select search control binds to: label and watermark texts, radio-button check
 * flags, Visibility values for the spinner, the records list and three more regions, and the
 * current selection as an IList, a single object and an index. VerbChanged and
 * SelectedValueChanged are plain settable bool flags, and UpdateSelectedValue is the only method.
 */
namespace weldaVo.iwFilePicker
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;

    public interface IAdvancedSearchMultiSelectCtrlViewModel
    {
        string SelectValuesButtonText { get; set; }

        string DataTypeText { get; set; }

        IList SelectedItems { get; set; }

        string SearchTypeText { get; set; }

        string ContainsReadioButtonText { get; set; }

        string StartsWithRadioButtonText { get; set; }

        bool ContainsRadioButtonIsChecked { get; set; }

        bool StartsWithRadioButtonIsChecked { get; set; }

        string SearchText { get; set; }

        bool IsEnabled { get; set; }

        bool DisplaySpinner { get; set; }

        Visibility SpinnerVisibility { get; set; }

        Visibility RecordsListBoxVisibility { get; set; }

        Visibility IsOneOf { get; set; }

        Visibility TextContains { get; set; }

        Visibility Is { get; set; }

        string TextContainsText { get; set; }

        object SelectedValue { get; set; }

        int SelectedIndex { get; set; }

        string IsWeldavoComboBoxWaterMarkText { get; set; }

        bool IsWeldavoComboBoxEnabled { get; set; }

        string ConWeldavoTextBoxWaterMarkText { get; set; }

        bool ConWeldavoTextBoxEnabled { get; set; }

        bool VerbChanged { get; set; }

        bool SelectedValueChanged { get; set; }

        /// <summary>
        /// Read-only list of the record model declared alongside, whose members carry Id,
        /// DisplayText and a Selected flag.
        /// </summary>
        List<IAdvancedSearchMultiSelectWndwRecordModel> ListSelectedValues { get; }

        /// <summary>
        /// Takes an untyped value; the interface does not fix how it relates to SelectedValue,
        /// SelectedIndex or SelectedItems.
        /// </summary>
        void UpdateSelectedValue(object value);
    }
}
