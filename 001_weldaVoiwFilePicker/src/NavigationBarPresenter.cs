/*
 * Coordinates the file picker's left-side navigation menu, sitting between a view and a model. The
 * constructor derives a dialog mode and connection mode from the form type and server. It asks the
 * model to build the menu items, then has the view render them. The view calls back into this
 * presenter for the item arrays, menu text and clicks. A menu click is turned into a data
 * container object that is handed to subscribers through the SelectContainer event. Connection
 * changes rebuild the menu and restore the last selection.
 */
namespace weldaVo.iwFilePicker {
    using System;
    using weldaVo.IWInterfaces;
    using weldaVo.iwObjects;

    public class NavigationBarPresenter : IFilePickerNavigationBar {
        private readonly IFilePickerNavigationBarView _navigationBarView = null;
        private readonly IFilePickerNavigationBarModel _navigationBarModel;
        private ConnectionMode _connectionMode;

        private string _menuIdSelected = null;
        private OpenFormCallerType _openFormCallerType = OpenFormCallerType.Default;
        /// <summary>
        /// Setting the caller rebuilds the menu, because IsOutlookProcess depends on it and is
        /// passed to the model's item setup.
        /// </summary>
        public OpenFormCallerType OpenFormCaller {
            get { return _openFormCallerType; }
            set {
                _openFormCallerType = value;
                SetUpNavigationLinks();
            }
        }
        /// <summary>
        /// True for SaveOffline, or for Open when the caller is Outlook; every other mode gives
        /// false.
        /// </summary>
        public bool IsOutlookProcess {
            get { return (_dialogMode == DialogMode.SaveOffline || (_dialogMode == DialogMode.Open && OpenFormCaller == OpenFormCallerType.Outlook)); }
        }

        /// <summary>
        /// Forwards to the view, which ignores menu clicks and Enter or Space presses while this is
        /// true; with no view it reads false and writes are dropped.
        /// </summary>
        public bool IsSearchPopUpOpened {
            get {
                return _navigationBarView != null && _navigationBarView.IsSearchPopUpOpened;
            }
            set {
                if(_navigationBarView != null) {
                    _navigationBarView.IsSearchPopUpOpened = value;
                }
            }
        }
        private readonly DialogMode _dialogMode;
        public NavigationBarPresenter(IFilePickerNavigationBarView navigationBarView, IWEnumFormType formType, IWWeldaVoServer wsServer)
        {
            // Both the server and the view are required; a null either way throws before any state
            // is set.
            ServerInstance = wsServer ?? throw new ArgumentNullException(nameof(wsServer));
            _navigationBarView = navigationBarView ?? throw new ArgumentNullException(nameof(navigationBarView));
            _dialogMode = DialogMode.Open;

            // The first guess at the mode comes from the server's live state; the offline form
            // types below override it.
            _connectionMode = (wsServer.IsConnected == IWEnumConnectionMode.eOnline) ? ConnectionMode.Online : ConnectionMode.Offline;

            // Only the five explicit form types change the dialog mode; None, Undefined, the
            // filed-email type and any other value keep the Open mode set above.
            switch (formType) {
                case IWEnumFormType.FormType_Open:
                    _dialogMode = DialogMode.Open;
                    break;
                case IWEnumFormType.FormType_Open_Offline:
                    _dialogMode = DialogMode.OpenOffline;
                    _connectionMode = ConnectionMode.Offline;
                    break;
                case IWEnumFormType.FormType_Save:
                    _dialogMode = DialogMode.Save;
                    break;
                case IWEnumFormType.FormType_Save_Offline:
                    _dialogMode = DialogMode.SaveOffline;
                    _connectionMode = ConnectionMode.Offline;
                    break;
                case IWEnumFormType.FormType_Browse:
                    _dialogMode = DialogMode.Browse;
                    break;
                case IWEnumFormType.ifFTNone:
                    break;
                case IWEnumFormType.ifFTUndefined:
                    break;
                case IWEnumFormType.ifFTMyFiledEmail:
                    break;
                default:
                    break;
            }

            // The model must exist and the view's Presenter must be set before
            // SetUpNavigationLinks. The view's AddMenuItems calls back into this presenter for the
            // item arrays, which read from the model.
            _navigationBarModel = NavigationBarModel.CreateInstance(_dialogMode, ServerInstance);
            _navigationBarView.Presenter = this;
            SetUpNavigationLinks();
        }

        private void SetUpNavigationLinks()
        {
            // Guards against being reached through the OpenFormCaller setter before the
            // constructor has assigned the model.
            if (_navigationBarModel == null || _navigationBarView == null)
                return;

            // The model prepares its item arrays first, so the view's AddMenuItems reads the
            // updated lists rather than the old ones.
            _navigationBarModel.SetupNavigationMenuItems(IsOutlookProcess);
            _navigationBarView.AddMenuItems(_connectionMode); 
        }

        public string GetMenuText(string strMenuId) {
            return _navigationBarModel.GetMenuText(strMenuId);
        }

        /// <summary>
        /// A replaceable factory; code that builds presenters through it can swap in another
        /// implementation without changing callers.
        /// </summary>
        public static Func<IFilePickerNavigationBarView, IWEnumFormType, IWWeldaVoServer, IFilePickerNavigationBar> CreateInstance { get; set; } = (view, formType, server) =>
        {
            return new NavigationBarPresenter(view, formType, server);
        };

        public string MenuIdSelected {
            get { return _menuIdSelected; }
        }
        public string SelectedUserTabUserId { get; set; } = "";

        /// <summary>
        /// Starts as expanded; Expand flips this flag and the view state together.
        /// </summary>
        private bool bMenuExpanded = true;

        public ConnectionMode ConnectionMode { get; set; }

        public IWWeldaVoServer ServerInstance { get; set; }

        public IFilePickerNavigationBarItem[] GetNavigationBarItemArray() {
            return _navigationBarModel.NavigationBarItemArray;
        }
        public IFilePickerNavigationBarItem[] GetNavigationBarOfflineItemArray() {
            return _navigationBarModel.NavigationBarOfflineItemArray;
        }
        /// <summary>
        /// Works as a toggle despite its name. When expanded it collapses the view and clears the
        /// flag; otherwise it expands and sets the flag. Two calls from the start give collapse,
        /// then expand.
        /// </summary>
        public void Expand() {
            if (bMenuExpanded) {
                _navigationBarView?.Collapse();
                bMenuExpanded = false;
                return;
            }
            _navigationBarView?.Expand();
            bMenuExpanded = true;
        }
        public bool IsExpanded() {
            return bMenuExpanded;
        }

        public void GoOffline() {
            _navigationBarView?.GoOffline();
        }

        public void GoOnline() {
            _navigationBarView?.GoOnline();
        }

        public void SelectMenu(string id) {
            _navigationBarView?.SelectMenu(id);
            // The id is stored even if the view finds no matching button, so a later reconnect
            // will try to reselect it.
            _menuIdSelected = id;
        }

        /// <summary>
        /// Maps a container's ImageKey to a menu id, so "imClients" selects "RecentClientsMenu".
        /// Any unmapped key leaves id empty and clears the selection instead.
        /// </summary>
        public void SelectMenu(IFilePickerContainer Location) {
            string id = "";

            switch (Location.ImageKey) {
                case "imRecentDocs":
                    id = "RecentDocumentsMenu";
                    break;
                case "imCheckedoutDocs":
                    id = "CheckedoutDocumentsMenu";
                    break;
                case "imRecentFolders":
                    id = "RecentFoldersMenu";
                    break;
                case "imRecentEmailFolders":
                    id = "RecentEmailFoldersMenu";
                    break;
                case "imMatters":
                    id = "MatterWorklistMenu";
                    break;
                case "imMyMatters":
                    id = "MyMattersMenu";
                    break;
                case "imClients":
                    id = "RecentClientsMenu";
                    break;
                case "imMyFavorites":
                    id = "MyFavoritesFolderMenu";
                    break;
                case "imRecentEMails":
                    id = "RecentFiledEmailsMenu";
                    break;
                case "imMyFiledEmails":
                    id = "MyFiledEmailsMenu";
                    break;
                default:
                    break;
            }

            if (!string.IsNullOrEmpty(id))
                SelectMenu(id);
            else
                UnSelectMenu();
        }

        public void UnSelectMenu() {
            _navigationBarView?.UnSelectMenu();
            // An empty string, not null, marks "nothing selected" after an explicit unselect;
            // before any selection the stored id is null.
            _menuIdSelected = "";
        }

        public event EventHandler<IFilePickerContainer> SelectContainer;

        /// <summary>
        /// Called by the view when a menu button is clicked or activated. It records the id and
        /// builds the container that backs that menu.
        /// </summary>
        public void OnSelectedItem(string strMenuId) {
            _menuIdSelected = strMenuId;

            IFilePickerContainer selectedContainer = null;
            // Recent documents, matter worklist and checked-out documents switch to portable-cache
            // versions when offline; the other menus build the same type in either mode. An
            // unknown id leaves the container null, and null is still raised to subscribers.
            switch (strMenuId) {
                case "RecentDocumentsMenu":
                    selectedContainer = (this._connectionMode == ConnectionMode.Online) ?
                        new DataGrid.CFilePickerRecentDocuments(ServerInstance.RestAgency, ServerInstance) : (IFilePickerContainer)new DataService.CFilePickerPortableRecentDocuments(ServerInstance, iwPortable.iwPortableCache.GetInstance());
                    break;
                case "MyFavoritesFolderMenu":
                    selectedContainer = new DataGrid.CFilePickerMyFavorites(ServerInstance.RestAgency, ServerInstance);
                    break;
                case "MyFiledEmailsMenu":
                    selectedContainer = new DataGrid.CFilePickerMyFiledEMails(ServerInstance);
                    break;
                case "RecentClientsMenu":
                    selectedContainer = new DataService.FilePickerRecentClients(ServerInstance.RestAgency, ServerInstance, true, new WRestQuery());
                    break;
                case "MatterWorklistMenu":
                    selectedContainer = (this._connectionMode == ConnectionMode.Online) ?
                        new DataGrid.CFilePickerRecentWorkSpaces(ServerInstance, SelectedUserTabUserId) : (IFilePickerContainer)new DataService.CFilePickerPortableRecentWorkSpaces(ServerInstance, iwPortable.iwPortableCache.GetInstance());
                    break;
                case "MyMattersMenu":
                    selectedContainer = new DataGrid.CFilePickerMyMatters(ServerInstance.RestAgency, ServerInstance, SelectedUserTabUserId);
                    break;
                case "RecentFoldersMenu":
                    // The two recent-folder menus share one type and differ only in the second
                    // argument, 0 here and 1 for the email folders.
                    selectedContainer = new DataService.CFilePickerRecentFolders(ServerInstance, 0, true, null);
                    break;
                case "RecentEmailFoldersMenu":
                    selectedContainer = new DataService.CFilePickerRecentFolders(ServerInstance, 1, true, null);
                    break;
                case "RecentFiledEmailsMenu":
                    selectedContainer = new DataGrid.FilePickerRecentEmails(ServerInstance, null);
                    break;
                case "CheckedoutDocumentsMenu":
                    selectedContainer = (this._connectionMode == ConnectionMode.Online) ?
                        new DataGrid.CFilePickerCheckedoutDocuments(ServerInstance.RestAgency, ServerInstance) : (IFilePickerContainer)new DataService.CFilePickerPortableCheckedOutDocuments(ServerInstance, iwPortable.iwPortableCache.GetInstance());
                    break;
            }
            
            SelectContainer?.Invoke(this, selectedContainer);
        }

        /// <summary>
        /// Handle the server connection changed event and updates the menu item list to its correct connection state.
        /// </summary>
        /// <param name="serverInstance">The IWServer instance</param>
        public void ServerConnectionChanged(IWWeldaVoServer serverInstance) {
            // A null server is ignored, leaving the previous server, mode and menu unchanged.
            if (serverInstance == null) return;

            ServerInstance = serverInstance;
            SelectedUserTabUserId = serverInstance.LoginUserID;
            // Here the mode comes only from the new server's state, so the offline forcing done in
            // the constructor for offline form types is not applied again.
            _connectionMode = (serverInstance.IsConnected == IWEnumConnectionMode.eOnline) ? ConnectionMode.Online : ConnectionMode.Offline;
            _navigationBarModel.ServerConnectionChanged(serverInstance);
            // AddMenuItems clears and recreates every button, losing the highlight. Reselecting
            // the stored id afterwards restores it. A null or unmatched id leaves nothing
            // selected.
            _navigationBarView.AddMenuItems(_connectionMode);
            _navigationBarView.SelectMenu(_menuIdSelected);
        }
    }
}
