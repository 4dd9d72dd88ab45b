/*
 * User selection view: load, text change and clear events, and a modal dialog.
 */
using System.Windows;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerUserSelectionView : IFilePickerCtrl
    {
        // Control events
        event RoutedEventHandler Loaded;

        event System.EventHandler<string> TextChanged;

        event System.EventHandler Clear;

        bool? ShowDialog(object owner);
    }
}
