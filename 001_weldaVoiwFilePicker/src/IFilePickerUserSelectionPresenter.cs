/*
 * Disposable presenter for choosing users, with the selection and a modal dialog.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerUserSelectionPresenter : IDisposable
    {
        IWUser[] SelectedUsers { get; set; }

        bool? ShowDialog(object owner);
    }
}
