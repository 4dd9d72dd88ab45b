/*
 * Combo box control contract adding a lookup event with LookupEventArgs, a selection event as
 * Action<object, object> without the sender-and-args convention, and a drop-down-closed event with
 * RoutedEventArgs.
 */
namespace weldaVo.iwFilePicker
{
    using System;
    using System.Windows;
    using weldaVo.iwFilePicker.Common;

    public interface IFilePickerComboBoxCtrl : IFilePickerCtrl
    {
        event EventHandler<LookupEventArgs> LookUp;

        event Action<object, object> SelectionChanged;

        event EventHandler<RoutedEventArgs> DropDownClosed;
    }
}
