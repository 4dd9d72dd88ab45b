/*
 * Extends IFilePickerCtrl for the filter pills control. It exposes the inner filter menu view and
 * can hide filters. It raises events when a pill tab closes, when the menu colour toggles, and
 * when the pills ask for a server search or a source option update.
 */
namespace weldaVo.iwFilePicker
{
    using global::weldaVo.iwFilePicker.FilterMenuPills;
    using System;

    public interface IFilePickerFilterMenuPills : IFilePickerCtrl
    {
        IFilterPickerFilterMenuView FilterPickerFilterMenuView { get; }

        event EventHandler SubMenuItemClosed;

        event EventHandler<FilterMenuPillsViewModel> PillTabItemOnClose;

        event EventHandler<bool> ToggleMenuColor;

        event EventHandler<string> SearchOptionFromServerViaPills;

        event EventHandler<weldaVo.iwFilePicker.FilterMenu.FilterMenuItemViewModel> UpdateSourceFilterOptionsViaPills;
        void HideFilters(bool hide);
    }
}
