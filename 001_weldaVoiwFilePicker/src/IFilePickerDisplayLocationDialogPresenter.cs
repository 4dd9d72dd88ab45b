/*
 * Presents a location dialog that reports the chosen location and a database update through
 * events, and shows the dialog for an owner through ShowDialog.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    public interface IFilePickerDisplayLocationDialogPresenter
    {
        event EventHandler<object> LocationSelected;
        event EventHandler<string> UpdateSelectedDatabaseWithWherUsedDb;
        bool? ShowDialog(object owner);
    }
}
