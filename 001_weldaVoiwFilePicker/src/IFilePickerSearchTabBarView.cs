/*
 * Describes the search tab bar view: loaded and selection-change events, an items source,
 * visibility, the selected value and item, a data context, and resource lookup by key.
 */
namespace weldaVo.iwFilePicker
{
    using System;
    using System.Collections;
    using System.Windows;

    public partial interface IFilePickerSearchTabBarView : IFilePickerCtrl
    {
        event EventHandler ControlLoaded;

        event EventHandler UserControlSearchTabSelectionChanged;

        IEnumerable ItemsSource { get; set;}

        Visibility Visibility { get; set;}

        object SelectedValue { get; set;}

        object FindResource(object ImageKey);

        object ViewDataContext { get; set; }

        object SelectedSearchTabBarItem { get; set; }
    }
}
