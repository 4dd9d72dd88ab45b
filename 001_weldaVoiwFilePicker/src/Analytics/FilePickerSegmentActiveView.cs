/*
 * Works out which view name the file picker is showing, for analytics, from a navigation-bar
 * presenter and a toolbar presenter held in static fields.
 * CreateFilePickerSegmentActiveViewInstance must run before GetActiveView returns anything but an
 * empty string. GetActiveView first asks GetPriorityActiveView, which checks search mode, the menu
 * id and the location type. Only when that gives an empty string does it fall back to its own
 * location-type switch. Reset disposes the toolbar presenter and clears both fields, so later
 * calls return empty again.
 */
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.DataService;

namespace weldaVo.iwFilePicker.Analytics
{
    public static class FilePickerSegmentActiveView
    {
        /// <summary>
        /// Shared by every caller in the process; the two fields are set together here and cleared
        /// together by Reset.
        /// </summary>
        private static IFilePickerNavigationBar _navBarPresenter;
        private static IFilePickerToolBarPresenter _toolBarPresenter;
        public static void CreateFilePickerSegmentActiveViewInstance(IFilePickerNavigationBar navBarPresenter, IFilePickerToolBarPresenter toolBarPresenter)
        {
            _navBarPresenter = navBarPresenter;
            _toolBarPresenter = toolBarPresenter;
        }
        public static string GetActiveView()
        {
            // With either presenter missing there is nothing to inspect, so the view name is
            // empty.
            if (_navBarPresenter == null || _toolBarPresenter == null)
                return string.Empty;

            // A non-empty priority answer wins over the location switch below; the priority method
            // is called a second time to return it.
            if (!string.IsNullOrEmpty(GetPriorityActiveView(_navBarPresenter.MenuIdSelected, _toolBarPresenter.InSearchMode, _toolBarPresenter.Location)))
                return GetPriorityActiveView(_navBarPresenter.MenuIdSelected, _toolBarPresenter.InSearchMode, _toolBarPresenter.Location);

            // Type-pattern cases are tried top to bottom and the first match wins; a location
            // matching none of them, including null, yields an empty string.
            switch (_toolBarPresenter.Location)
            {
                case IFilePickerWorkSpaceRootFolders _:
                    return "In Workspace";
                case IFilePickerRecentClients _:
                    return "Recent Clients";
                case IFilePickerMyFavorites _:
                    return "My Favorites";
                case IFilePickerWorkSpace _:
                    return "In Workspace";
                case IFilePickerDocuments _:
                    return "Checked-out Documents";
                case IFilePickerRecentEMails _:
                    return "Recently Filed Emails";
                case IFilePickerMyFiledEMails _:
                    return "My Filed Emails";
                default:
                    return string.Empty;
            }
        }

        private static string GetPriorityActiveView(string navBarMenuId, bool inSearchMode, IFilePickerContainer location)
        {
            // Search mode outranks everything; for example, a recent-documents location while
            // searching still reports "Search Results".
            if (inSearchMode)
                return "Search Results";

            switch (location)
            {
                case IFilePickerRecentDocuments _:
                    return "Recent Documents";
                // A null location returns empty here, and GetActiveView's switch then also ends in
                // its default case.
                case null:
                    return string.Empty;
                default:
                    // The menu id is checked before the remaining location types, so any non-null
                    // location other than recent documents reports "Recent Email Folders" while
                    // that menu is selected.
                    switch (navBarMenuId)
                    {
                        case "RecentEmailFoldersMenu":
                            return "Recent Email Folders";
                        default:
                            switch (location)
                            {
                                case IFilePickerRecentFolders _:
                                    return "Recent Document Folders";
                                case IFilePickerMyMatters _:
                                    return "My Workspaces";
                                case IFilePickerRecentWorkSpaces _:
                                    return "Recent Workspaces";
                                case CFilePickerMyFavoritesCategory _:
                                    return "In Tab";
                                case IFilePickerFolder _:
                                    return "In Folder";
                                case CFilePickerClient _:
                                    return "In Client";
                                default:
                                    return string.Empty;
                            }
                    }
            }
        }

        /// <summary>
        /// The toolbar presenter is disposed here, so it should not be used elsewhere after Reset.
        /// </summary>
        public static void Reset()
        {
            _toolBarPresenter?.Dispose();
            _toolBarPresenter = null;
            _navBarPresenter = null;
        }
    }
}
