/*
 * Builds the list of user tabs for one server connection. The logged-in user comes first, with no
 * close button. After it come the users the server returns for my matters whose ids appear in the
 * registry value stored by UserTabBarPresenter, each closable. When nothing is stored, the login
 * user's id is used instead; when the server is unreachable, no further tabs are added.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System.Windows;
using System.Linq;

namespace weldaVo.iwFilePicker.TabBar
{
    [ExcludeFromCodeCoverage]
    public class UserTabBarViewModel : BindableSource
    {
        private const string FILE_PICKER_REGISTRY_PATH = @"Software\weldaVo\Work\10.0\NativeFilePicker\User Views";

        #region Data members

        public ObservableCollection<TabBarUserItem> ItemsSource { get; }

        public string AddButtonToolTip { get; set; }

        #endregion

        #region Ctor

        public UserTabBarViewModel(IWWeldaVoServer serverInstance)
        {

            ItemsSource = new ObservableCollection<TabBarUserItem>();
            IWUser loginUser = serverInstance.LoginUser;
            IWUser[] users = Array.Empty<IWUser>();
            // Reads the comma-separated ids saved under a value named after the server's display
            // name, with null as the default when absent.
            var persistedUsers = RegistryHandler.GetStringValue(FILE_PICKER_REGISTRY_PATH, serverInstance.Display_name ?? "", null);
            if (loginUser != null)
            {
                var userTabItem = new TabBarUserItem(loginUser.user_id, "", loginUser.full_name)
                {
                    weldaVoCloseButtonVisible = Visibility.Collapsed,
                    AutomationId = loginUser.user_id
                };

                ItemsSource.Add(userTabItem);
            }
            if (string.IsNullOrEmpty(persistedUsers))
                persistedUsers = loginUser?.user_id;

            var dataService = new FilePickerDataService(serverInstance.RestAgency);

            // Users are fetched only when the server is reachable, for its first database and the
            // logged-in user.
            if (serverInstance.IsReachable)
                users = dataService.GetMyMattersUsers(serverInstance.Databases[0], serverInstance.LoginUserID);

            // A user is kept when its id occurs in the stored comma-separated text.
            foreach (var tabUserItem in users
                .Where(user => persistedUsers.Contains(user.user_id))
                .Select(user => new
                {
                    user,
                    userItem = new TabBarUserItem(user.user_id, "", user.full_name)
                    {
                        weldaVoCloseButtonVisible = Visibility.Visible,
                        AutomationId = user.user_id
                    }
                })
                .Select(a => a.userItem))
            {
                ItemsSource.Add(tabUserItem);
            }

            AddButtonToolTip = LocalizableResources.NATIVE_FILE_PICKER_ADD_EDIT_USERS_VIEW_LABEL;
        }
        #endregion
    }
}
