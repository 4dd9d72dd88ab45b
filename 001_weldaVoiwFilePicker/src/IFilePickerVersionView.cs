/*
 * Versions view: a selection event and a flag for the unable-to-access display.
 */
using System;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerVersionView : IFilePickerCtrl
    {
        event EventHandler SelectionChanged;
        bool DisplayUnableToAccessView { get; set; }
    }
}
