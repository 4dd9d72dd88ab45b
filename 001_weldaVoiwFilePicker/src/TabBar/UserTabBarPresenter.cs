/*
 * Drives the bar of user tabs that lets the user switch between, add and remove other users'
 * views. The constructor subscribes to the view's events and hides the bar. The view model is
 * built when the view raises ControlLoaded, or again on ServerConnectionChanged, and the add and
 * close handlers expect it to exist by then. Each change to the tab list is written to the
 * registry as comma-separated user ids, under a value named after the server's display name, so
 * the view model can restore the tabs later. Tab choices are reported through the SelectUser event
 * and to analytics through Track.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using System.Threading.Tasks;
using System.Text;
using System.Collections.Generic;
using weldaVo.iwFilePicker.SelectUsers;
using System.Windows.Input;
using System.Linq;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.iwFilePicker.TabBar
{
    public class UserTabBarPresenter : IFilePickerUserTabBarPresenter, IDisposable, IFilePickerAnalytic
    {
        /// <summary>
        /// Registry key under which the tab list is stored; UserTabBarViewModel reads the same key.
        /// </summary>
        private const string FILE_PICKER_REGISTRY_PATH = @"Software\weldaVo\Work\10.0\NativeFilePicker\User Views";

        #region Instance members

        private IWWeldaVoServer _serverInstance;
        private readonly IFilePickerUserTabBarView _userTabBar;
        private UserTabBarViewModel _userTabBarViewModel;
        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised with the user id of the tab to show; the sender is this presenter on a tab click
        /// and the view's sender after a close.
        /// </summary>
        public event EventHandler<string> SelectUser;
        public bool OfflineMode { get; set; }
        private IFilePickerContainer _filePickerContainer;
        #endregion
        #region Properties

        /// <summary>
        /// The bar is shown only for the recent-workspaces and my-matters containers, and only when
        /// not offline. OfflineMode is read at assignment time, so it must be set before Location
        /// to take effect.
        /// </summary>
        public IFilePickerContainer Location
        {
            get => _filePickerContainer;
            set
            {
                _filePickerContainer = value;
                if (!OfflineMode && ((_filePickerContainer is IFilePickerRecentWorkSpaces) || (_filePickerContainer is IFilePickerMyMatters)))
                    ChangeVisibility(Visibility.Visible);
                else
                {
                    ChangeVisibility(Visibility.Collapsed);
                }
            }
        }


        public object SelectedUserItem
        {
            get => _userTabBar?.SelectedUserItem;
            set
            {
                if (value is TabBarUserItem tabBar && _userTabBar != null)
                    _userTabBar.SelectedUserItem = tabBar;
            }
        }

        #endregion

        #region Ctor

        public UserTabBarPresenter(IFilePickerUserTabBarView view, IWWeldaVoServer serverInstance)
        {
            _ = view ?? throw new ArgumentNullException(nameof(view));
            _serverInstance = serverInstance ?? throw new ArgumentNullException(nameof(serverInstance));
            _userTabBar = view;
            _userTabBar.UserControlUserTabSelectionChanged += UserTabBar_UserControlUserTabSelectionChanged;
            _userTabBar.ControlLoaded += OnControlLoaded;
            _userTabBar.UserControlUserTabAddItemClick += OnUserControlUserTabAddItemClick;
            _userTabBar.UserControlUserTabItemCloseClick += OnUserControlUserTabItemCloseClick;
            // Starts hidden until Location picks a container that shows it.
            _userTabBar.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region event handlers

        private void OnUserControlUserTabItemCloseClick(object sender, RoutedEventArgs e)
        {
            var userItem = GetTabUserItem(e);

            if (userItem == null)
                return;

            // The index and the current selection are captured before removal so a neighbour can
            // be picked afterwards.
            var index = _userTabBarViewModel.ItemsSource.IndexOf(userItem);
            var selectedUserView = _userTabBar.SelectedUserItem;
            _userTabBarViewModel.ItemsSource.Remove(userItem);
            var sb = new StringBuilder();
            foreach (TabBarUserItem tmp in _userTabBarViewModel.ItemsSource)
            {
                sb.Append(tmp.UserId + ",");
            }

            // Joins the ids as "a,b," and trims the trailing comma to store "a,b"; an empty list
            // stores an empty string.
            RegistryHandler.SetStringValue(FILE_PICKER_REGISTRY_PATH, 
                _serverInstance.Display_name ?? "",  
                sb.ToString().Trim(new char[] { ',' }));
            Track("User Views Updated");

            if (!_userTabBarViewModel.ItemsSource.Any())
                return;

            // If the selected tab survived the removal, the selection stays as it was and no event
            // is raised.
            if (_userTabBarViewModel.ItemsSource.Contains<object>(selectedUserView))
                return;

            // Closing the last tab leaves index one past the end, so it steps back: with A,B,C and
            // C (index 2) closed, Count-1 is 1, index becomes 1 and B is selected. Closing a
            // middle tab keeps the index, which now points at the following tab.
            if (index > _userTabBarViewModel.ItemsSource.Count - 1)
                index -= 1;

            _userTabBar.SelectedUserItem = _userTabBarViewModel.ItemsSource[index];
            SelectUser?.Invoke(sender, _userTabBarViewModel.ItemsSource[index].UserId);
        }

        /// <summary>
        /// The closed item arrives either as the TabBarUserItem itself or as a ListBoxItem whose
        /// DataContext holds it; any other DataContext yields null and the close is ignored.
        /// </summary>
        private static TabBarUserItem GetTabUserItem(RoutedEventArgs e)
        {
            if (e.OriginalSource is TabBarUserItem tabUserItem)
                return tabUserItem;

            if (((ListBoxItem)e.OriginalSource).DataContext is TabBarUserItem tabItem)
                return tabItem;

            return null;
        }

        /// <summary>
        /// Opens the user-selection dialog pre-filled with the current tabs. On OK the tab list is
        /// rebuilt from the dialog's selection in its order and persisted; on cancel, tabs and
        /// registry stay unchanged. In both cases focus is cleared and the dialog presenter
        /// disposed.
        /// </summary>
        private void OnUserControlUserTabAddItemClick(object sender, RoutedEventArgs e)
        {
            var view = SelectUsers.FilePickerUserSelectionWindow.CreateInstance();
            var selectUsersPresenter = FilePickerUserSelectionPresenter.CreateInstance(view, _serverInstance);
            selectUsersPresenter.SelectedUsers = _userTabBarViewModel.ItemsSource.Select(item => new WUser
            {
                id = item.UserId,
                user_id = item.UserId,
                full_name = item.FullName
            }).Cast<IWUser>().ToArray();

            var dlg = selectUsersPresenter.ShowDialog(sender);

            if (dlg.HasValue && dlg.Value)
            {
                _userTabBarViewModel.ItemsSource.Clear();
                var loginUser = _serverInstance.LoginUser;

                TabBarUserItem selectUser = null;
                StringBuilder strUsers = new StringBuilder();
                foreach (var user in selectUsersPresenter.SelectedUsers)
                {
                    strUsers.Append(user.id + ",");
                    var userItem = new TabBarUserItem(user.id,
                        FilePickerDataServiceBase.GetInitials(user.full_name), user.full_name)
                    { AutomationId = user.id };
                    // The first chosen user who is not the logged-in user becomes the selected
                    // tab; if there is none, SelectedUserItem is not set here.
                    if (selectUser == null && user.user_id != loginUser.user_id)
                    {
                        selectUser = userItem;
                    }
                    _userTabBarViewModel.ItemsSource.Add(userItem);

                    // The logged-in user's tab cannot be closed.
                    if (userItem.UserId == loginUser.user_id)
                        userItem.weldaVoCloseButtonVisible = Visibility.Collapsed;
                }

                if (selectUser != null && _userTabBar != null)
                    _userTabBar.SelectedUserItem = selectUser;

                RegistryHandler.SetStringValue(FILE_PICKER_REGISTRY_PATH, _serverInstance.Display_name ?? "", strUsers.ToString().Trim(new char[] { ',' }));
            }
            Keyboard.ClearFocus();
            selectUsersPresenter.Dispose();
        }
        #endregion

        #region Privates

        private void ChangeVisibility(Visibility visible)
        {
            _userTabBar.Visibility = visible;
        }

        /// <summary>
        /// Empty ids are ignored, so neither SelectUser nor tracking fires for them.
        /// </summary>
        private void OnUserTabSelected(string strUserId)
        {
            if (string.IsNullOrEmpty(strUserId))
                return;

            SelectUser?.Invoke(this, strUserId);
            Track("User View Tab Clicked");
        }

        private void UserTabBar_UserControlUserTabSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (_userTabBar?.SelectedUserItem is TabBarUserItem tabItem)
                OnUserTabSelected(tabItem.UserId);
        }

        /// <summary>
        /// The view model's constructor reads the registry and may query the server, so it runs on
        /// a worker thread. The await resumes on the captured synchronization context, the UI
        /// thread for a WPF event, before the results are handed to the view.
        /// </summary>
        private async void OnControlLoaded(object sender, EventArgs e)
        {
            await Task.Run(() => _userTabBarViewModel = new UserTabBarViewModel(_serverInstance));
            _userTabBar.AddButtonToolTip = _userTabBarViewModel.AddButtonToolTip;
            _userTabBar.ItemsSource = _userTabBarViewModel.ItemsSource;
            if (_serverInstance?.LoginUser != null)
            {
                _userTabBar.SelectedUserItem = _serverInstance.LoginUser.id;
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the view model synchronously on the calling thread for the new server and
        /// replaces the tabs in the view.
        /// </summary>
        public void ServerConnectionChanged(IWWeldaVoServer serverInstance)
        {
            _serverInstance = serverInstance;
            _userTabBarViewModel = new UserTabBarViewModel(_serverInstance);
            _userTabBar.ItemsSource = _userTabBarViewModel.ItemsSource;
            _userTabBar.AddButtonToolTip = _userTabBarViewModel.AddButtonToolTip;
        }

        public static Func<IFilePickerUserTabBarView, IWWeldaVoServer, IFilePickerUserTabBarPresenter>
            CreateInstance { get; set; } = (IFilePickerUserTabBarView view, IWWeldaVoServer serverInstance) =>
            {
                return new UserTabBarPresenter(view, serverInstance);
            };

        #region IFilePickerAnalytic Members

        /// <summary>
        /// The returned data holds only the active view, whatever the event id.
        /// </summary>
        public Dictionary<string, object> GetFilePickerAnalyticInfo(string eventId)
        {
            return new Dictionary<string, object>()
            {
                {"activeView ", FilePickerSegmentHandler.GetActiveView()}
            };
        }

        public void Track(string eventId)
        {
            FilePickerSegmentHandler.SendDataToSegment(eventId, GetFilePickerAnalyticInfo(eventId));
        }


        #endregion

        #region Dispose
        /// <summary>
        /// Detaches every handler attached in the constructor so the view's events no longer reach
        /// this presenter.
        /// </summary>
        private void UnregisterEvenHandlers()
        {
            _userTabBar.UserControlUserTabSelectionChanged -= UserTabBar_UserControlUserTabSelectionChanged;
            _userTabBar.ControlLoaded -= OnControlLoaded;
            _userTabBar.UserControlUserTabAddItemClick -= OnUserControlUserTabAddItemClick;
            _userTabBar.UserControlUserTabItemCloseClick -= OnUserControlUserTabItemCloseClick;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnregisterEvenHandlers();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
