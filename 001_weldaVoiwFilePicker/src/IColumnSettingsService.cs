/*
 * Column source for the add/remove column dialog: each method takes a container and returns an
 * ObservableCollection of the dialog view model's Column type, for the allowed, configured or
 * default set; the third parameter is named differently but has the same type.
 */
namespace weldaVo.iwFilePicker
{
    using System.Collections.ObjectModel;
    using weldaVo.iwFilePicker.AddRemoveColumn;

    public interface IColumnSettingsService
    {
        ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> GetAllowedViewList(IFilePickerContainer oContainer);

        ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> GetConfiguredList(IFilePickerContainer oContainer);

        ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> GetDefaultColumns(IFilePickerContainer oCurrent);
    }
}
