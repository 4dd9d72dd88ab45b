/*
 * Presents the navigation bar. It expands, switches online or offline, selects menus by id or by
 * container, and raises SelectContainer. It keeps the connection mode, the server, the selected
 * user tab, the caller type and the search popup state, and it provides separate arrays of online
 * and offline items.
 */
namespace weldaVo.iwFilePicker
{
    using global::weldaVo.IWInterfaces;
    using System;

    public interface IFilePickerNavigationBar
    {
        void Expand();
        bool IsExpanded();
        void GoOffline();
        void GoOnline();
        void SelectMenu(string id);
        /// <summary>
        /// SelectMenu is overloaded so a caller can pass either a string id or a container.
        /// </summary>
        void SelectMenu(IFilePickerContainer Location);
        void UnSelectMenu();
        void OnSelectedItem(string strMenuId);
        event EventHandler<IFilePickerContainer> SelectContainer;
        string GetMenuText(string strMenuId);
        IFilePickerNavigationBarItem[] GetNavigationBarItemArray();
        IFilePickerNavigationBarItem[] GetNavigationBarOfflineItemArray();

        string MenuIdSelected { get; }

        ConnectionMode ConnectionMode { get; set; }

        IWWeldaVoServer ServerInstance { get; set; }

        string SelectedUserTabUserId { get; set; }

        /// <summary>
        /// Takes the new server when the connection changes; ServerInstance can also be set
        /// directly.
        /// </summary>
        void ServerConnectionChanged(IWWeldaVoServer serverInstance);

        OpenFormCallerType OpenFormCaller { get; set; }

        bool IsOutlookProcess { get; }

        bool IsSearchPopUpOpened { get; set; }
    }
}
