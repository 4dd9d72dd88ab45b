/*
 * Has a view model signal its presenter through a parameterless NotifyPresenter event.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    public interface IFilePickerFilterMenuViewModel
    {
        event EventHandler NotifyPresenter;
    }
}
