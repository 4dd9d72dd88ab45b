/*
 * Runs a dialog for picking users. The constructor hooks the view's events and sets a view model
 * as its data context. When the view loads, OnViewLoaded fills the list with the login user and
 * with users fetched on a background task, then puts a filtered, sorted collection view over the
 * list. Typing stores the search text and refreshes that view, so Filter runs again for each item.
 * When the dialog is accepted, ShowDialog copies the checked items back into SelectedUsers, and
 * Track sends analytics events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwObjects;

namespace weldaVo.iwFilePicker.SelectUsers
{
    public class FilePickerUserSelectionPresenter : IFilePickerUserSelectionPresenter, IDisposable, IFilePickerAnalytic
    {
        private readonly IFilePickerUserSelectionView _view;
        private readonly IWWeldaVoServer _server;
        /// <summary>
        /// Stays null until OnViewLoaded finishes, which is why OnTextChanged and Dispose check for
        /// null.
        /// </summary>
        private ICollectionView _userCollectionView;

        /// <summary>
        /// Callers can set this before the view loads so that fetched users with a matching user_id
        /// start checked. ShowDialog replaces it only when the dialog is accepted.
        /// </summary>
        public IWUser[] SelectedUsers { get; set; } = [];

        /// <summary>
        /// The constructor is protected, so callers build instances through the settable
        /// CreateInstance factory.
        /// </summary>
        protected FilePickerUserSelectionPresenter(IFilePickerUserSelectionView view, IWWeldaVoServer server)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _server = server ?? throw new ArgumentNullException(nameof(server));

            _view.Loaded += OnViewLoaded;
            _view.TextChanged += OnTextChanged;
            _view.Clear += OnClearText;

            _view.DataContext = new FilePickerUserSelectionViewModel()
            {
                Title = LocalizableResources.ADD_USER_VIEW,
                Watermark = LocalizableResources.NATIVE_FILE_PICKER_SEARCH_FOR_USERS_LABEL
            };
        }

        private void OnClearText(object sender, EventArgs e)
        {
            ((FilePickerUserSelectionViewModel)_view.DataContext).SearchText = string.Empty;
        }

        public bool? ShowDialog(object owner)
        {
            var dialogResult = _view.ShowDialog(owner);
            // A null result and a false result both count as a cancel. The raw result is returned
            // and SelectedUsers is left unchanged.
            if (dialogResult == null || !dialogResult.Value)
            {
                Track("User View Dialog Cancelled");
                return dialogResult;
            }
            var currentSelectedUserViews = SelectedUsers;
            var vm = (FilePickerUserSelectionViewModel)_view.DataContext;
            // Both id and user_id get the item's Id. That Id came from the fetched user's user_id,
            // or from LoginUserID for the first item.
            SelectedUsers = vm.Users
                .Where(user => user.IsSelected)
                .Select(user => new WUser() { id = user.Id, user_id = user.Id, full_name = user.Name })
                .Cast<IWUser>()
                .ToArray();
            // Fires only when the count changes or an old id is missing from the new set. For
            // example, old {a,b} and new {b,a} sends nothing, while old {a} and new {a,b} sends
            // the event. The method returns true either way.
            if (currentSelectedUserViews.Length != SelectedUsers.Length || !Array.TrueForAll(currentSelectedUserViews,
                    x => Array.Exists(SelectedUsers, y => y.id == x.id)))
            {
                Track("User Views Updated");
            }

            return true;
        }

        protected virtual IWUser[] GetUsers()
        {
            // Runs on a thread-pool thread through Task.Run and queries the first database for the
            // login user.
            var filePickerDataService = new FilePickerDataService(_server.RestAgency);
            return filePickerDataService.GetMyMattersUsers(_server.Databases[0], _server.LoginUserID);
        }

        protected virtual ICollectionView GetDefaultView(object source)
        {
            return CollectionViewSource.GetDefaultView(source);
        }

        /// <summary>
        /// The current user is added first and is always checked. The await has no ConfigureAwait,
        /// so the additions after it resume on the captured context.
        /// </summary>
        private async void OnViewLoaded(object sender, EventArgs e)
        {
            var vm = (FilePickerUserSelectionViewModel)_view.DataContext;
            vm.Users.Add(new UserItem()
            {
                Id = _server.LoginUserID,
                Name = _server.LoginUser.full_name,
                IsCurrentUser = true,
                IsSelected = true
            });
            var users = await Task.Run(GetUsers);
            foreach (var user in users)
            {
                // A fetched user starts checked if its id equals the login id or its user_id
                // matches an entry already in SelectedUsers.
                var isSelected = SelectedUsers.Where(selectedUser => selectedUser.user_id == user.user_id);
                vm.Users.Add(new UserItem()
                {
                    Id = user.user_id,
                    Name = user.full_name, 
                    IsSelected = user.id == _server.LoginUserID || isSelected.Any(),
                    IsCurrentUser = user.id == _server.LoginUserID
                });
            }
            _view.DataContext = vm;
            // The filter and sort keys are attached only after the list is complete. Until then,
            // text changes only update SearchText.
            _userCollectionView = GetDefaultView(vm.Users);
            _userCollectionView.Filter = Filter;
            // Sort keys apply in order: the current user first, then selected users, then the name.
            _userCollectionView.SortDescriptions.Add(new SortDescription()
            {
                PropertyName = nameof(UserItem.IsCurrentUser),
                Direction = System.ComponentModel.ListSortDirection.Descending
            });
            _userCollectionView.SortDescriptions.Add(new SortDescription()
            {
                PropertyName = nameof(UserItem.IsSelected),
                Direction = System.ComponentModel.ListSortDirection.Descending
            });
            _userCollectionView.SortDescriptions.Add(new SortDescription()
            {
                PropertyName = nameof(UserItem.Name),
                Direction = System.ComponentModel.ListSortDirection.Ascending
            });
        }

        /// <summary>
        /// SearchText must be set before Refresh because Filter reads it from the view model.
        /// </summary>
        private void OnTextChanged(object sender, string e)
        {
            ((FilePickerUserSelectionViewModel)_view.DataContext).SearchText = e;
            _userCollectionView?.Refresh();
        }

        /// <summary>
        /// Empty or whitespace search text shows every item. Otherwise an item matches on a
        /// current-culture, case-insensitive substring of Description or Id; for example, "ab"
        /// matches the Id "JAB".
        /// </summary>
        private bool Filter(object oUser)
        {
            var vm = (FilePickerUserSelectionViewModel)_view.DataContext;
            if (string.IsNullOrWhiteSpace(vm.SearchText))
            {
                return true;
            }

            if (oUser is not UserItem user)
            {
                return false;
            }

            return user.Description.IndexOf(vm.SearchText, StringComparison.CurrentCultureIgnoreCase) != -1 ||
                   user.Id.IndexOf(vm.SearchText, StringComparison.CurrentCultureIgnoreCase) != -1;
        }

        /// <summary>
        /// Only the disposing path does work: it unhooks Loaded and TextChanged and detaches the
        /// filter.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }
            _view.Loaded -= OnViewLoaded;
            _view.TextChanged -= OnTextChanged;
            if (_userCollectionView != null) _userCollectionView.Filter = null;
            _userCollectionView = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Dictionary<string, object> GetFilePickerAnalyticInfo(string eventId)
        {
            return new Dictionary<string, object>
            {
                ["activeView "] = FilePickerSegmentHandler.GetActiveView()
            };
        }

        /// <summary>
        /// Builds the payload from the active view and sends it with eventId as the event name.
        /// </summary>
        public void Track(string eventId)
        {
            var info = GetFilePickerAnalyticInfo(eventId);
            FilePickerSegmentHandler.SendDataToSegment(eventId, info);
        }

        /// <summary>
        /// Settable factory; assigning a different delegate changes what type of presenter callers
        /// receive.
        /// </summary>
        public static Func<IFilePickerUserSelectionView, IWWeldaVoServer, IFilePickerUserSelectionPresenter>
            CreateInstance { get; set; } =
            (view, server) => new FilePickerUserSelectionPresenter(view, server);
    }
}
