/*
 * Contract for the toolbar view. It raises events for the navigation buttons, breadcrumb and path
 * clicks, search, search history and popups. It also offers methods the owner calls to update
 * buttons, paths and history filtering. It is disposable.
 */
using System;
using System.Collections;
using System.Windows;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker
{
	public interface IFilePickerToolBarView : IDisposable
    {
		event EventHandler SubMenuClosed;
		event EventHandler<string> ToggleMenuColor;
		event EventHandler<string> UpdateMostRecentSearchText;
		event EventHandler ExpandButtonClick;
		event EventHandler BackButtonClick;
        event EventHandler NextButtonClick;
        event EventHandler UpButtonClick;
        event EventHandler PathButtonClick;
        /// <summary>
        /// Select and SearchHistorySelectedItem carry untyped objects, so handlers must cast them
        /// to the expected type.
        /// </summary>
        event EventHandler<object> Select;
		event EventHandler AdvancedSearchButtonClick;
		/// <summary>
		/// The payload is an untyped Hashtable, so the keys a handler reads must match those the
		/// raiser stores.
		/// </summary>
		event EventHandler<Hashtable> CloseSearchHistoryRecordClick;
		event EventHandler<object> SearchHistorySelectedItem;
        event EventHandler<IFilePickerToolBarSearchDataModel> SearchClick;
        event EventHandler AdvanceSearchClick;
        event EventHandler<IFilePickerToolBarBreadCrumbModel> SelectedBreadCrumb;
        event EventHandler BreadCrumbEllipseClick;
        /// <summary>
        /// Unlike the other events, this is a routed event handler, so handlers receive
        /// RoutedEventArgs.
        /// </summary>
        event RoutedEventHandler ClearSearchHistoryClick;
        event EventHandler<IFilePickerToolBarSearchByTypeModel> SearchByTypeSelectionChanged;
        event EventHandler SearchPopUpOpened;
        event EventHandler ApplyUserSelectedLibraries;
        event EventHandler SearchPopUpClosed;
        event EventHandler LoadSearchTips;

        object ParentWindow { get;}
		weldaVo.IWInterfaces.IWWeldaVoServer ServerInstance { get; set; }
        object ViewDataContext { get; set; }

        string DummySearchBoxText { get; set; }

        string SearchTextBoxWaterMarkText { get; set; }
        bool IsAdvancedSearchOpen { get; set; }

        /// <summary>
        /// The back button update takes the whole history, while the next and up buttons take only
        /// a flag.
        /// </summary>
        void UpdateBackButton(IFilePickerHistory history);

        void EnableNextButton(bool enable);

        void EnableUpButton(bool enable);

        void AddPath(string name, string imgKey, object tag);

        void FilterSearchHistory(weldaVo.iwFilePicker.SearchPanel.SearchType searchType);

        void HideAdvancedSearchButton(bool hide);
    }
}
