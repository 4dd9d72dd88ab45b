/*
 * Describes the navigation bar view. It holds its presenter and mirrors the presenter's expand,
 * online, offline and menu selection calls.
 */
namespace weldaVo.iwFilePicker
{
    using global::weldaVo.IWInterfaces;

    public interface IFilePickerNavigationBarView
    {
        IFilePickerNavigationBar Presenter { get; set;}

        void AddMenuItems(ConnectionMode connectionMode);
        void Expand();
        void Collapse();
        /// <summary>
        /// The view reports MenuWidth as a read-only value.
        /// </summary>
        int MenuWidth { get; }
        void GoOffline();
        void GoOnline();
        void SelectMenu(string id);
        void UnSelectMenu();

        bool IsSearchPopUpOpened { get; set; }
    }
}
