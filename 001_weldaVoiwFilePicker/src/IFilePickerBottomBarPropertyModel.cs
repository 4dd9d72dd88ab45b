/*
 * One property editor in the bottom bar: the profile attribute and object it edits, the WPF
 * Control built for it with name, type and style key, and label text, style and label model. Each
 * editable value (text, selected value, items source, checked state, selected date) is paired with
 * a bool Bind flag, and HasError is read-only beside a settable ErrorMessage.
 */
namespace weldaVo.iwFilePicker
{
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Windows.Controls;
    using weldaVo.IWInterfaces;

    public interface IFilePickerBottomBarPropertyModel
    {
        WSProfileAttributeID ProfileAttributeId { get; set; }

        IWObject WObject { get; set; }

        Control PropertyControl { get; set; }

        string ControlName { get; set; }

        string ControlType { get; set; }

        string ControlStyleKey { get; set; }

        bool BindControlText { get; set; }

        string ControlText { get; set; }

        bool BindControlSelectedValue { get; set; }

        object ControlSelectedValue { get; set; }

        bool BindControlItemsSource { get; set; }

        IEnumerable ControlItemsSource { get; set; }

        string ControlDisplayMemberPath { get; set; }

        bool BindControlIsChecked { get; set; }

        bool ControlIsChecked { get; set; }

        bool BindControlSelectedDate { get; set; }

        object ControlSelectedDate { get; set; }

        string LabelText { get; set; }

        string LabelStyleKey { get; set; }

        bool HasError { get; }

        string ErrorMessage { get; set; }

        /// <summary>
        /// Observable list typed with WSProfileAttributeID, the same id type as ProfileAttributeId,
        /// kept per control.
        /// </summary>
        ObservableCollection<WSProfileAttributeID> ControlRequiredProperties { get; set; }

        IFilePickerBottomBarPropertyLabelModel LabelTextModel { get; set; }

        bool IsControlGotOnFocusSetUp { get; set; }

        /// <summary>
        /// Object-typed like ControlSelectedValue; the contract does not fix when one is copied to
        /// the other.
        /// </summary>
        object TempControlSelectedValue { get; set; }
    }
}
