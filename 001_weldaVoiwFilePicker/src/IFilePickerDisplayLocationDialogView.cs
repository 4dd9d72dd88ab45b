/*
 * Adds a selection-change event and an owner-taking ShowDialog to IFilePickerCtrl.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    public interface IFilePickerDisplayLocationDialogView : IFilePickerCtrl
    {
        event EventHandler SelectedItemChanged;
        bool? ShowDialog(object owner);
    }
}
