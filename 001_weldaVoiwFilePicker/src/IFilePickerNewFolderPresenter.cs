/*
 * Presents a new-folder dialog with a folder name, an add call, a dialog and a RefreshGrid event
 * carrying a string.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    public interface IFilePickerNewFolderPresenter
    {
        event EventHandler<String> RefreshGrid;

        string FolderName
        {
            get; set;
        }

        void AddNewFolder();

        bool? ShowDialog(object owner);
    }
}
