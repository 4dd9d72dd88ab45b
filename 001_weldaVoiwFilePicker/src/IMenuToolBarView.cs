/*
 * Grid toolbar view: button events, tooltips, the properties checked state, record count texts and
 * load more visibility.
 */
using System;
using System.Windows;

namespace weldaVo.iwFilePicker
{
    public interface IMenuToolBarView : IFilePickerCtrl
    {
        event EventHandler RefreshButtonClick;

	    event EventHandler GridSettingButtonClick;

        event EventHandler PropertiesButtonClick;

        event EventHandler NewFolderButtonClick;

        event EventHandler LoadMoreButtonClick;

        event EventHandler<bool?> PropertiesButtonCheckedChanged;

        string RefreshButtonToolTip { get; set; }
        string GridSettingsButtonToolTip { get; set; }
        string PropertiesButtonToolTip { get; set; }

        bool? PropertiesButtonIsChecked { get; set; } 
        /// <summary>
        /// Counts reach the view as preformatted strings, while the presenter holds them as a model
        /// and an int.
        /// </summary>
        string DataGridRecordCountText { get; set; }
        string DataGridSelectedRecordCountText { get; set; }

        Visibility LoadMoreButtonVisibility { get; set; }
    }   
}
