/*
 * User tab bar view with bindable items, visibility, selected item and add button tooltip. The
 * three click events are routed events, so handlers receive RoutedEventArgs, while ControlLoaded
 * uses plain EventArgs.
 */
using System;
using System.Collections;
using System.Windows;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerUserTabBarView : IFilePickerCtrl
    {
        // Control events
        event EventHandler ControlLoaded;
        event RoutedEventHandler UserControlUserTabAddItemClick;
        event RoutedEventHandler UserControlUserTabSelectionChanged;
        event RoutedEventHandler UserControlUserTabItemCloseClick;

        IEnumerable ItemsSource { set; get; }
        Visibility Visibility { get; set; }
        object SelectedUserItem { get; set; }
        string AddButtonToolTip { get; set; }
    }
}
