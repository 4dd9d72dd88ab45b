/*
 * Contract for a text input control that can be restricted to integers within optional long
 * bounds. It shows error indicator text and raises text change, preview input and paste events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerTextCtrl : IFilePickerCtrl
    {
        bool IsIntegerInput { get; set; }
        long? IntegerInputMin { get; set; }
        long? IntegerInputMax { get; set; }

        string ErrorIndicatorText { get; set; }

        // Control events
        event Action<object, string> TextBoxTextChanged;

        event Action<object, TextCompositionEventArgs> TextBoxPreviewTextChanged;

        event Action<object, DataObjectPastingEventArgs> TextBoxPasting;
    }
}
