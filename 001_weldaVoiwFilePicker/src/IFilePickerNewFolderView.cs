/*
 * Describes the new-folder view. It takes a FilePickerNewFolderViewModel through LoadModal and
 * notifies the presenter, the grid and the error display through events.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    using weldaVo.iwFilePicker.NewFolder;

    public interface IFilePickerNewFolderView : IFilePickerCtrl
    {
        event EventHandler NotifyPresenter;
        event EventHandler<String> NotifyGrid;
        event EventHandler DisplayErrorMessage;

        void LoadModal(FilePickerNewFolderViewModel newFolderViewModel);
        bool? ShowDialog(object owner);
    }
}
