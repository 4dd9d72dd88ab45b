/*
 * Presents the search tab bar. It owns a view model and a view, and holds a SearchItem, a caller
 * type, a server and an offline flag. DoSearch runs a search for a tab item and returns a
 * container.
 */
namespace weldaVo.iwFilePicker
{
    using global::weldaVo.iwFilePicker.TabBar;
    using global::weldaVo.IWInterfaces;
    using System;
    public interface IFilePickerSearchTabBarPresenter : IDisposable
    {
        SearchTabBarViewModel ViewModel { get; set; }

        IFilePickerSearchTabBarView SearchTabBarView { get; }

        /// <summary>
        /// SelectSearchContainer hands the chosen container to its subscribers.
        /// </summary>
        event EventHandler<IFilePickerContainer> SelectSearchContainer;

        global::weldaVo.iwFilePicker.SearchPanel.SearchItem SearchItem { get; set; }

        IFilePickerContainer DoSearch(TabBarSearchItem tabBarSearchItem);

        OpenFormCallerType OpenFormCaller { get; set; }

        bool IsOutlook { get; }

        bool IsAttachment { get; }

        object SelectedSearchTabBarItem { get; set; }

        /// <summary>
        /// Takes the current history record and the search results container as two separate
        /// containers.
        /// </summary>
        void SetCurrentHistoryRecordSearchType(IFilePickerContainer currentHistoryRecord, IFilePickerContainer searchResults);
        IWWeldaVoServer Server
        {
            get; set;
        }

        bool OfflineMode
        {
            get; set;
        }
    }
}
