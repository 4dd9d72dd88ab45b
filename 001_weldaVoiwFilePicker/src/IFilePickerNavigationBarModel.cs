/*
 * Supplies the navigation bar items, online and offline, and menu text by id. It rebuilds them
 * when the server changes or when setup runs.
 */
namespace weldaVo.iwFilePicker
{
    using global::weldaVo.IWInterfaces;

    public interface IFilePickerNavigationBarModel
    {
        string GetMenuText(string uid);

        IFilePickerNavigationBarItem[] NavigationBarItemArray { get; }

        IFilePickerNavigationBarItem[] NavigationBarOfflineItemArray { get; }

        void ServerConnectionChanged(IWWeldaVoServer serverInstance);

        /// <summary>
        /// isOutlookProcess defaults to false when the caller omits it.
        /// </summary>
        void SetupNavigationMenuItems(bool isOutlookProcess = false);

    }
}
