/*
 * Connects the toolbar view to the rest of the file picker. It re-raises the view's button events
 * as its own, owns the view model bound as the view's DataContext, and turns record counts and the
 * current folder into toolbar state. The constructor subscribes to six view events and Dispose
 * removes the same six, so the two lists must change together. EnableDisableNewFolderButton weighs
 * folder type, offline mode, configuration and effective rights. Load more clicks are also sent to
 * analytics.
 */
#region

using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
using System;
using System.Collections.Generic;
using System.Windows;

#endregion

namespace weldaVo.iwFilePicker.MenuToolBar
{
    /// <summary>
    /// MenuToolbar 
    /// Presenter
    /// </summary>
    public class MenuToolBarPresenter : IMenuToolBarPresenter, IDisposable, IFilePickerAnalytic
    {
        private readonly IMenuToolBarView _view;

        #region Event handlers
        public event EventHandler OnRefreshButtonClick;
        public event EventHandler OnGridSettingButtonClick;
        public event EventHandler OnPropertiesButtonClick;
        public event EventHandler OnNewFolderButtonClick;
        public event EventHandler<bool?> OnPropertiesButtonCheckedChanged;
        public event EventHandler OnLoadMoreButtonClick;

        private MenuToolBarPresenter(IMenuToolBarView view)
        {
            _view = view ?? throw new ArgumentNullException("view");
            
            // Every handler added here has a matching removal in UnregisterEventHandlers.
            _view.RefreshButtonClick += RefreshButtonClick;
            _view.GridSettingButtonClick += GridSettingButtonClick;
            _view.PropertiesButtonClick += PropertiesButtonClick;
            _view.PropertiesButtonCheckedChanged += ViewPropertiesButtonCheckedChanged;
            _view.NewFolderButtonClick += NewFolderButtonClick;
            _view.LoadMoreButtonClick += View_LoadMoreButtonClick;
            
            // The view model is created once per presenter and bound as the view's DataContext.
            // Later changes made through MenuToolBarViewModel reach the view through
            // property-change notifications.
            MenuToolBarViewModel = new MenuToolBarViewModel();
            _view.DataContext = MenuToolBarViewModel; 
        }

        /// <summary>
        /// Sends the analytics event before forwarding the click, and forwards with this presenter
        /// as sender rather than the view's sender.
        /// </summary>
        private void View_LoadMoreButtonClick(object sender, EventArgs e)
        {
            Track("Load more results");

            OnLoadMoreButtonClick?.Invoke(this, e);
        }

        /// <summary>
        /// Like the load-more handler, this passes the presenter as sender. The refresh, new
        /// folder, properties and grid settings handlers pass on the view's original sender
        /// instead.
        /// </summary>
        private void ViewPropertiesButtonCheckedChanged(object sender, bool? e)
        {
            OnPropertiesButtonCheckedChanged?.Invoke(this, e);
        }

        private void RefreshButtonClick(object sender, EventArgs e)
        {
            OnRefreshButtonClick?.Invoke(sender, e);
        }

        private void NewFolderButtonClick(object sender, EventArgs e)
        {
            OnNewFolderButtonClick?.Invoke(sender, e);
        }


        private void PropertiesButtonClick(object sender, EventArgs e)
        {
            OnPropertiesButtonClick?.Invoke(sender, e);
        }
        private void GridSettingButtonClick(object sender, EventArgs e)
        {
            OnGridSettingButtonClick?.Invoke(sender, e);
        }
        #endregion

        public MenuToolBarViewModel MenuToolBarViewModel { get; set; }

        /// <summary>
        /// Reads as false both when there is no view model and when the checked state is null.
        /// Writes are ignored when there is no view model.
        /// </summary>
        public bool? PropertiesIsChecked
        {
            get
            {
                return MenuToolBarViewModel != null && MenuToolBarViewModel.PropertiesButtonIsChecked.GetValueOrDefault();
            }
            set
            {
                if (MenuToolBarViewModel != null)
                    MenuToolBarViewModel.PropertiesButtonIsChecked = value;
            }
        }

        /// <summary>
        /// Starts by enabling and showing the button, then turns both off as soon as any check
        /// fails. The quick checks come first: no folder in the container, offline mode, the button
        /// switched off in configuration, or a saved-search folder. Otherwise the folder's current
        /// data is loaded, and the button stays on only if that data exists and its effective
        /// rights are neither no_access nor read. For example, read rights hide the button, and so
        /// does a null lookup result.
        /// </summary>
        public void EnableDisableNewFolderButton(IFilePickerContainer filePickerContainer, bool OfflineMode)
        {
            MenuToolBarViewModel.EnableDisableNewFolderButton = true;
            MenuToolBarViewModel.IsNewFolderButtonVisible = true;
            var folderObj = filePickerContainer?.WObject as IWFolder;
            // A null container, or one whose WObject is not an IWFolder, gives null here and
            // leaves through the early exit.
            if (folderObj is null ||
                OfflineMode ||
                !new FilePickerConfiguration().IsShowNewFolderButtonEnabled ||
                folderObj.Is_Content_Saved_Search ||
                folderObj.Is_Container_Saved_Search)
            {
                MenuToolBarViewModel.EnableDisableNewFolderButton = false;
                MenuToolBarViewModel.IsNewFolderButtonVisible = false;
                return;
            }

            IWFolder parentFolderData;
            //check for whether folder is Shortcut Object
            if (folderObj is IWFolderShortcut || folderObj is IWWorkspaceShortcut)
            {
                // A shortcut is resolved to its target, and the target's rights decide. A result
                // that is not an IWFolder becomes null, which disables the button.
                parentFolderData = FilePickerDataServiceBase.ResolveShortcut(folderObj) as IWFolder;
            }
            else if (folderObj is IWWorkspace)
            {
                // Workspaces and plain folders are fetched again through the folder's own server
                // REST agency, and the call runs on the caller's thread.
                parentFolderData = folderObj.Server.RestAgency.WorkspaceAgent.GetWorkspaceProperties(folderObj);
            }
            else
            {
                parentFolderData = folderObj.Server.RestAgency.FolderAgent.GetFolder(folderObj.Database, folderObj.ID);
            }
            if (parentFolderData != null && parentFolderData.EffectiveRights != WSAccessRights.no_access && parentFolderData.EffectiveRights != WSAccessRights.read)
            {
                return;
            }

            MenuToolBarViewModel.EnableDisableNewFolderButton = false;
            MenuToolBarViewModel.IsNewFolderButtonVisible = false;
        }
        /// <summary>
        /// Starts at -1, which the setter treats the same as zero.
        /// </summary>
        int _dataGridSelectedRecordCount = -1;
        private readonly string _dataGridSelectedRecordText = weldaVo.Common.Properties.LocalizableResources.NATIVE_FILE_PICKER_SELECTED_LABEL;

        private IFilePickerDataGridRowCountModel _dataGridRecordCount;

        /// <summary>
        /// The model is stored even when there is no view. A null model collapses Load more and
        /// clears the total-count text, which hides its label in the view. Otherwise the view takes
        /// the model's Load more visibility and its row count text.
        /// </summary>
        public IFilePickerDataGridRowCountModel DataGridRecordCount
        {
            get => _dataGridRecordCount;
            set
            {
                _dataGridRecordCount = value;

                if (_view == null)
                    return;

                if (_dataGridRecordCount == null)
                {
                    _view.LoadMoreButtonVisibility = Visibility.Collapsed;
                    _view.DataGridRecordCountText = "";
                    return;
                }

                _view.LoadMoreButtonVisibility = _dataGridRecordCount.LoadMoreButtonVisibility;
                _view.DataGridRecordCountText = _dataGridRecordCount.RowCountText;

            }
        }

        /// <summary>
        /// Zero or less sends empty text, which hides the selected-count label. A positive count is
        /// joined to the localized selected label with a space, so 3 gives "3 " followed by that
        /// label.
        /// </summary>
        public int DataGridSelectedRecordCount
        {
            get => _dataGridSelectedRecordCount;
            set
            {
                _dataGridSelectedRecordCount = value;
                if (_view == null)
                    return;

                if (_dataGridSelectedRecordCount <= 0)
                    _view.DataGridSelectedRecordCountText = "";
                else
                    _view.DataGridSelectedRecordCountText = $"{_dataGridSelectedRecordCount} {_dataGridSelectedRecordText}";

            }
        }

        /// <summary>
        /// Default
        /// </summary>
        public static Func<IMenuToolBarView, IMenuToolBarPresenter> CreateInstance { get; set; } = view => new MenuToolBarPresenter(view);

        /// <summary>
        /// Returns a single entry holding the active view from FilePickerSegmentHandler, whatever
        /// eventId is passed.
        /// </summary>
        public Dictionary<string, object> GetFilePickerAnalyticInfo(string eventId)
        {
            return new Dictionary<string, object>() { { "activeView ", FilePickerSegmentHandler.GetActiveView() } };
        }

        /// <summary>
        /// Collects the analytic info for the event and passes the event name and that info to
        /// FilePickerSegmentHandler.SendDataToSegment.
        /// </summary>
        public void Track(string eventId)
        {
            FilePickerSegmentHandler.SendDataToSegment(eventId, GetFilePickerAnalyticInfo(eventId));
        }

        #region IDisposable
        /// <summary>
        /// Unregister handlers to avoid memory leaks
        /// </summary>
        private void UnregisterEventHandlers()
        {
            _view.RefreshButtonClick -= RefreshButtonClick;
            _view.GridSettingButtonClick -= GridSettingButtonClick;
            _view.PropertiesButtonClick -= PropertiesButtonClick;
            _view.PropertiesButtonCheckedChanged -= ViewPropertiesButtonCheckedChanged;
            _view.NewFolderButtonClick -= NewFolderButtonClick;
            _view.LoadMoreButtonClick -= View_LoadMoreButtonClick;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Handlers are unregistered only on an explicit Dispose; a call with disposing set to
            // false does nothing.
            if (disposing)
            {
                UnregisterEventHandlers();
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Cleanup
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
