/*
 * Holds search tab bar state: the tab items, Outlook and attachment flags, visibility, the server,
 * the caller type and automation help text. SetUpSearchTabBar takes a SearchItem, and
 * SearchTabBarOpenFormViewModel takes a caller type.
 */
namespace weldaVo.iwFilePicker
{
    using global::weldaVo.iwFilePicker.TabBar;
    using global::weldaVo.IWInterfaces;
    using System.Collections.ObjectModel;
    using System.Windows;

    public interface IFilePickerSearchTabBarViewModel
    {
        /// <summary>
        /// ItemsSource is an ObservableCollection, so bound views see tabs as they are added or
        /// removed.
        /// </summary>
        ObservableCollection<TabBarSearchItem> ItemsSource { get; set; }

        /// <summary>
        /// IsOutlook and IsAttachment are read-only here, as on the presenter.
        /// </summary>
        bool IsOutlook { get; }

        bool IsAttachment { get; }

        Visibility ViewVisibility { get; set; }

        void SearchTabBarOpenFormViewModel(OpenFormCallerType openFormType);

        void SetUpSearchTabBar(global::weldaVo.iwFilePicker.SearchPanel.SearchItem searchItem);

        IWWeldaVoServer ServerInstance { get; set; }

        string AutomationHelpText
        {
            get; set;
        }

        OpenFormCallerType OpenFormCaller { get; set; }
    }
}
