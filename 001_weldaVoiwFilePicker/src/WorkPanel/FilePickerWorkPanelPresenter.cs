/*
 * Coordinates the picker's side work panel. It builds the profile, security, version and preview
 * presenters over the view's sub-panels, chooses which tabs apply to the selected object, and
 * loads only the selected tab. Each tab change from the view cancels the previous load through a
 * fresh CancellationTokenSource, runs View again and then sends analytics. Requests from the
 * sub-panels open the location and group-member dialogs, and location results are re-raised as
 * WhereUsed and WhereUsedDatabase. View, the tab handler and the analytics methods share
 * _selectedTab and _currentWObject. Dispose unhooks the handlers and cancels any pending load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DisplayLocation;
using weldaVo.iwFilePicker.GroupMember;
using weldaVo.iwFilePicker.PreviewPanel;
using weldaVo.iwFilePicker.ProfilePanel;
using weldaVo.iwFilePicker.SecurityPanel;
using weldaVo.iwFilePicker.VersionPanel;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwFilePicker.WorkPanel
{
    public class FilePickerWorkPanelPresenter : IFilePickerWorkPanelPresenter
    {
        private readonly IFilePickerWorkPaneView _workPaneView;
        private readonly IFilePickerProfilesPresenter _profilesPresenter;
        private readonly IFilePickerSecurityPresenter _securityPresenter;
        private readonly IFilePickerVersionPresenter _versionPresenter;
        private readonly IFilePickerPreviewPresenter _previewPresenter;
        /// <summary>
        /// Tab index used by View and by analytics. 0 is profiles, 1 security, 2 version and 3
        /// preview.
        /// </summary>
        private int _selectedTab;
        private IWObject _currentWObject;
        /// <summary>
        /// Replaced on every tab change. The previous source is cancelled and disposed first, so a
        /// load for the old tab sees cancellation.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private bool OfflineMode { get; set; }
        /// <summary>
        /// Set to 1 only while ProfilesPanel_OnViewSecurityDetails switches tabs. It suppresses
        /// tracking in Tabs_SelectionChanged and marks the analytics source as the link.
        /// </summary>
        private int _segmentSourceViewSecurityDetails;

        /// <summary>
        /// Static and settable, and the constructor is private. Replacing this delegate changes
        /// what every later caller receives.
        /// </summary>
        public static Func<IFilePickerWorkPaneView, IWEnumFormType, IFilePickerWorkPanelPresenter>
            CreateInstance { get; set; } =
            (view, formType) => new FilePickerWorkPanelPresenter(view, formType);

        private FilePickerWorkPanelPresenter(IFilePickerWorkPaneView paneView, IWEnumFormType formType = default)
        {
            _workPaneView = paneView ?? throw new ArgumentNullException(nameof(paneView));

            OfflineMode = formType is IWEnumFormType.FormType_Open_Offline
                or IWEnumFormType.FormType_Save_Offline;

            // Only the profiles presenter is given the offline flag. The other presenters are
            // created without it.
            _profilesPresenter = FilePickerProfilesPresenter.CreateInstance(paneView.ProfilesPanel, FilePickerProfileDataService.Instance);
            _profilesPresenter.OfflineMode = OfflineMode;
            _securityPresenter = FilePickerSecurityPresenter.CreateInstance(paneView.SecurityPanel, FilePickerSecurityDataService.Instance);
            _versionPresenter = FilePickerVersionPresenter.CreateInstance(paneView.VersionPanel, FilePickerVersionDataService.Instance);
            _previewPresenter = FilePickerPreviewPresenter.CreateInstance(paneView.PreviewPanel);
            
            RegisterEventHandlers();
            // Takes the view's initial tab before any SelectionChanged arrives, so the first View
            // has a tab to dispatch on.
            _selectedTab = _workPaneView.SelectedTab;
            // ShowSelectedItemToViewMessage casts DataContext back to WorkPanelViewModel, so it
            // depends on this assignment.
            _workPaneView.DataContext = new WorkPanelViewModel();
        }

        public event EventHandler<object> WhereUsed;
        public event EventHandler<object[]> VersionSelectionChanged;
        public event EventHandler<string> WhereUsedDatabase;

        public bool MultipleVersionSelection
        {
            get => _versionPresenter.MultipleSelection;
            set => _versionPresenter.MultipleSelection = value;
        }

        public object[] SelectedVersions => _versionPresenter.SelectedVersions;
        public bool Visible
        {
            get => _workPaneView.Visible;
            set => _workPaneView.Visible = value;
        }

        public void ClearSelectedVersions()
        {
            _versionPresenter.ClearSelectedVersions();
        }

        public async Task View(IWObject iWObject, CancellationToken token)
        {
            // The object is stored even when the pane is hidden or the object is null. A later tab
            // change or show then loads this object.
            _currentWObject = iWObject;
            if (_currentWObject == null || !_workPaneView.Visible)
                return;


            try
            {
                // Version tab is shown for documents except shortcuts. Preview is shown for
                // documents, and only online. Security is shown for offline documents only, or
                // online for anything that is not a client.
                _workPaneView.ShowVersionTab(iWObject is IWDocument b && b.WSType != WSTypes.WSTypes_DocumentShortcut);
                _workPaneView.ShowPreviewTab(iWObject is IWDocument && !OfflineMode);

                if (OfflineMode)
                    _workPaneView.ShowSecurityTab(iWObject is IWDocument);
                else
                    _workPaneView.ShowSecurityTab(iWObject is not IWClient);

                // Version and preview (tabs 2 and 3) are hidden for non-documents, so the
                // selection falls back to profiles.
                if (iWObject is not IWDocument && _selectedTab > 1)
                {
                    _selectedTab = 0;
                    _workPaneView.SelectedTab = _selectedTab;
                }
                if (_currentWObject is IWEmail email)
                    _currentWObject = await Task.Run(() =>new WDocumentWrapper(email.Server.RestAgency.DocumentAgent.GetDocument(email), email.Server), token);

                switch (_selectedTab)
                {
                    case 0:
                        await _profilesPresenter.ViewProfiles(_currentWObject, token);
                        break;
                    case 1:
                        await _securityPresenter.ViewSecurity(_currentWObject, token);
                        break;
                    case 2:
                        await _versionPresenter.ViewVersion(_currentWObject, token);
                        break;
                    case 3:
                        // Preview runs only for documents and is synchronous, unlike the other
                        // three cases.
                        if (_currentWObject is IWDocument iwDocumentWObject)
                        {
                            Preview(iwDocumentWObject);
                        }
                        break;
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.PublishException(ExceptionType.Unknown, ex, string.Empty);
            }
        }

        /// <summary>
        /// Passing true switches to the placeholder message: it hides three tabs, clears the
        /// current object here and in three presenters, empties the profiles panel and selects tab
        /// 0. Passing false only swaps the two visibilities and leaves all state alone.
        /// </summary>
        public void ShowSelectedItemToViewMessage(bool bShow)
        {
            var viewModel = (WorkPanelViewModel)_workPaneView.DataContext;
            viewModel.MessageVisibility = (bShow ? Visibility.Visible : Visibility.Collapsed);
            viewModel.PropertyVisibility = (bShow ? Visibility.Collapsed : Visibility.Visible);

            if (!bShow)
                return;

            _workPaneView.ShowSecurityTab(false);
            _workPaneView.ShowVersionTab(false);
            _workPaneView.ShowPreviewTab(false);

            _currentWObject = null;
            _profilesPresenter.CurrentObject = null;
            _securityPresenter.CurrentObject = null;
            _versionPresenter.CurrentObject = null;

            _workPaneView.ProfilesPanel.Clear();
            _workPaneView.SelectedTab = 0;
        }

        private void Preview(IWDocument document)
        {
            // A shortcut is previewed as its target. A null target clears the preview, and a
            // target that is not a document leaves the preview untouched.
            if (document is IWDocumentShortcut)
            {
                IWObject target = FilePickerDataServiceBase.ResolveShortcut(document);
                if (target == null)
                {
                    _previewPresenter.PreviewIwDocument(null);
                    return;
                }
                else if (target is IWDocument targetDoc)
                {
                    document = targetDoc;
                }
                else
                {
                    return;
                }
            }

            _previewPresenter.PreviewIwDocument(document);
        }

        private void ProfilesPanel_OnViewLocation(object sender, EventArgs e)
        {
            if (_currentWObject == null)
                return;
            var dialogView = FilePickerDisplayLocationDialog.CreateInstance();
            IWObject currentWObject = _currentWObject;

            // Shortcuts are resolved first, so the dialog is built for the target rather than the
            // shortcut.
            if (FilePickerDataServiceBase.IsShortcut(_currentWObject))
            {
                currentWObject = FilePickerDataServiceBase.ResolveShortcut(_currentWObject);
            }
            var presenter = FilePickerDisplayLocationDialogPresenter.CreateInstance(dialogView, currentWObject);

            presenter.LocationSelected += OnLocationSelected;
            presenter.UpdateSelectedDatabaseWithWherUsedDb += Presenter_UpdateSelectedDatabaseWithWherUsedDb;
            // The handlers are attached only around ShowDialog. Any event the dialog raises after
            // it returns is not forwarded.
            presenter.ShowDialog(sender);
            presenter.LocationSelected -= OnLocationSelected;
            presenter.UpdateSelectedDatabaseWithWherUsedDb -= Presenter_UpdateSelectedDatabaseWithWherUsedDb;
        }

        private void Presenter_UpdateSelectedDatabaseWithWherUsedDb(object sender, string db)
        {
            this.WhereUsedDatabase?.Invoke(sender, db);
        }

        private void OnLocationSelected(object sender, object e)
        {
            this.WhereUsed?.Invoke(sender, e);
        }

        /// <summary>
        /// async void event handler. It records the new tab before loading so that View and
        /// analytics see it. For example, switching to tab 1 with an object selected sends "Side
        /// Panel Clicked" and then "Security Details Viewed".
        /// </summary>
        private async void Tabs_SelectionChanged(object sender, int e)
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            _selectedTab = e;

            try
            {
                await View(_currentWObject, _cancellationTokenSource.Token);
                // Nothing is tracked without a current object, or while the security-link handler
                // has its flag set, because that handler sends its own event.
                if (_currentWObject == null ||  _segmentSourceViewSecurityDetails != 0)
                    return;

                Track("Side Panel Clicked");
                if (_selectedTab == 1)
                    Track("Security Details Viewed");
            }
            catch (TaskCanceledException)
            {
                //Do nothing
            }
        }

        private void SecurityPanel_OnViewGroupMembers(object sender, object e)
        {
            if (_workPaneView.SecurityPanel.DataContext == null)
                return;

            // Finds the trustee whose Id matches the event payload, comparing their string forms.
            // If nothing matches, null is passed to the dialog.
            var viewModel = ((FilePickerSecurityViewModel)_workPaneView.SecurityPanel.DataContext)
                .AclViewModel.FirstOrDefault((item => item.Id.ToString() == e.ToString()))
                   as TrusteeViewModel;

            var dialogView = GroupMemberDialog.CreateInstance();
            dialogView.ParentWindow = sender;
            // Uses the current object's server for member lookup, so this expects an object to be
            // selected.
            var dialogPresenter = GroupMemberPresenter.CreateInstance(dialogView, _currentWObject.Server.RestAgency);
            dialogPresenter.ShowDialog(viewModel);
        }

        private void VersionPresenter_SelectionChanged(object sender, object[] e)
        {
            VersionSelectionChanged?.Invoke(sender, e);
        }

        private void RegisterEventHandlers()
        {
            _workPaneView.SelectionChanged += Tabs_SelectionChanged;
            _workPaneView.ProfilesPanel.OnViewLocation += ProfilesPanel_OnViewLocation;
            _workPaneView.ProfilesPanel.OnViewSecurityDetails += ProfilesPanel_OnViewSecurityDetails;
            _workPaneView.SecurityPanel.ViewGroupMembers += SecurityPanel_OnViewGroupMembers;
            _versionPresenter.SelectionChanged += VersionPresenter_SelectionChanged;
        }

        private void ProfilesPanel_OnViewSecurityDetails(object sender, EventArgs e)
        {
            // The flag brackets the tab switch. Analytics then report the source as "view security
            // link", and Tabs_SelectionChanged skips its own tracking while the flag is set.
            _segmentSourceViewSecurityDetails = 1;
            Track("Security Details Viewed");
            _workPaneView.SelectedTab = 1;
            _segmentSourceViewSecurityDetails = 0;
        }

        private void UnRegisterEventHandlers()
        {
            // Must mirror RegisterEventHandlers exactly, or handlers would keep this presenter
            // reachable from the view.
            _workPaneView.SelectionChanged -= Tabs_SelectionChanged;
            _workPaneView.ProfilesPanel.OnViewLocation -= ProfilesPanel_OnViewLocation;
            _workPaneView.ProfilesPanel.OnViewSecurityDetails -= ProfilesPanel_OnViewSecurityDetails;
            _workPaneView.SecurityPanel.ViewGroupMembers -= SecurityPanel_OnViewGroupMembers;
            _versionPresenter.SelectionChanged -= VersionPresenter_SelectionChanged;
        }

        #region IDisposable Support

        /// <summary>
        /// Passing false does nothing. Passing true unhooks events, cancels any pending load and
        /// disposes the preview panel and the version and preview presenters.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            UnRegisterEventHandlers();
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _workPaneView.PreviewPanel.Dispose();
            _versionPresenter.Dispose();
            _previewPresenter.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Segment Analytic Related

        public Dictionary<string, object> GetFilePickerAnalyticInfo(string eventId)
        {
            Dictionary<string, object> analyticData = new();
            // Only these two event ids carry data. Any other id gets an empty dictionary.
            if (eventId != "Side Panel Clicked" &&
                eventId != "Security Details Viewed")
                return analyticData;

            var strSelectedTab = GetSegmentSelectedTab(_selectedTab);
            if (!string.IsNullOrEmpty(strSelectedTab))
                analyticData["tabName"] = strSelectedTab;

            var segmentObjectType = FilePickerSegmentHandler.GetSegmentSelectedObject(_currentWObject, out var segmentObjectName);
            
            if (!string.IsNullOrEmpty(segmentObjectType))
                analyticData["type"] = segmentObjectType;
            // "name" is added even when it is null or empty, unlike "type" and "tabName", which
            // are added only when non-empty.
            analyticData["name"] = segmentObjectName;

            if (eventId != "Security Details Viewed")
                return analyticData;

            // 0 means the user picked the Security tab directly. Any other value means the request
            // came through the profiles panel link.
            analyticData["source"] =
                _segmentSourceViewSecurityDetails == 0
                    ? "view security tab"
                    : "view security link";

            return analyticData;
        }

        public void Track(string eventId)
        {
            FilePickerSegmentHandler.SendDataToSegment(eventId, GetFilePickerAnalyticInfo(eventId));
        }

        /// <summary>
        /// Maps tab index to its analytics label. Any index outside 0 to 3 returns empty, so
        /// GetFilePickerAnalyticInfo leaves out "tabName".
        /// </summary>
        private static string GetSegmentSelectedTab(int selectedTab)
        {
            switch (selectedTab)
            {
                case 0:
                    return "properties";
                case 1:
                    return "security";
                case 2:
                    return "version";
                case 3:
                    return "preview";
                default:
                    return string.Empty;
            }
        }

        #endregion
    }
}
