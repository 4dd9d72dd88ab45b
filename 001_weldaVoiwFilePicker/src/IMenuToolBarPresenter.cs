/*
 * Disposable presenter for the grid toolbar. It holds the properties toggle state, the record
 * count model, the selected count and its view model. It raises refresh, settings, properties,
 * checked-change, new folder and load more events.
 */
using System;
using weldaVo.iwFilePicker.MenuToolBar;
using weldaVo.iwFilePicker.ProfilePanel;

namespace weldaVo.iwFilePicker
{
    public interface IMenuToolBarPresenter : IDisposable
    {
        /// <summary>
        /// Nullable bool, matching the three-state checked value the properties button reports.
        /// </summary>
        bool? PropertiesIsChecked { get; set; }
        IFilePickerDataGridRowCountModel DataGridRecordCount { get; set; }
        int DataGridSelectedRecordCount { get; set; }
        event EventHandler OnRefreshButtonClick;
        event EventHandler OnGridSettingButtonClick;
        event EventHandler OnPropertiesButtonClick;
        event EventHandler<bool?> OnPropertiesButtonCheckedChanged;
        event EventHandler OnNewFolderButtonClick;
        event EventHandler OnLoadMoreButtonClick;

        void EnableDisableNewFolderButton(IFilePickerContainer filePickerContainer, bool OfflineMode);

        MenuToolBarViewModel MenuToolBarViewModel { get; set; }
    }
}
