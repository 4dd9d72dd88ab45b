/*
 * Filter menu view events: menu color toggle, submenu close, source option update, text source
 * filtering and a string search against the server.
 */
using System;
namespace weldaVo.iwFilePicker
{
    public interface IFilterPickerFilterMenuView : IFilePickerCtrl
    {
        event EventHandler<bool> ToggleMenuColor;
        event EventHandler SubMenuClosed;
        event EventHandler<weldaVo.iwFilePicker.FilterMenu.FilterMenuItemViewModel> UpdateSourceFilterOptions;
        event EventHandler<weldaVo.iwFilePicker.FilterMenu.FilterMenuItemViewModel> TextSourceTextBoxFilter;
        event EventHandler<string> SearchOptionFromServer;
    }
}
