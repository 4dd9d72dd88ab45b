/*
 * Contract for the toolbar view model. It holds tooltip and label texts, search type choices,
 * search history, breadcrumbs and their tree, filter menu items, selected libraries and keyword
 * data per search type. Beyond state, it offers lookups from a SearchType to keyword models,
 * builders for watermark and breadcrumb label text, and a NotifyPresenter event that hands a
 * filter menu item to its listener.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.SearchPanel;
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerToolBarViewModel
    {
        string BackToolTipText { get; set; }
        string ForwardToolTipText { get; set; }
        string UpToolTipText { get; set; }
        string AdvancedSearchToolTipText { get; set; }
        string SearchByTypeHistoryLabelText { get; set; }
        string SearchByTypeHistoryAdvancedSearchLabelText { get; set; }
        bool IsInOutLook { get; set; }
        ObservableCollection<IFilePickerToolBarSearchByTypeModel> SearchByTypeData { get; set;}
        /// <summary>
        /// Typed as object, so readers must cast the selected item to the search type model they
        /// expect.
        /// </summary>
        object SelectedSeachByTypeItem { get; set; }
        string MostRecentSearchText { get; set; }
        string SearchByTextClearRecentSearchesLabel { get; set; }
        ObservableCollection<IFilePickerToolBarSearchHistoryModel> SearchHistoryData { get; set; }
        string NoSearchHistoryRecordMessage { get; set; }
        string RecentSearchesLabelText { get; set; }
        ObservableCollection<IFilePickerToolBarBreadCrumbModel> BreadCrumbData { get; set; }

        string SearchText { get; set; }

        void ToolBarOpenFormViewModel(IWInterfaces.OpenFormCallerType openFormType);

        ObservableCollection<IFilePickerToolBarBreadCrumbTreeViewItemModel> BreadCrumbTreeViewData { get; set; }
        string SearchByTextUserLabelText { get; set; }
        List<IFilePickerToolBarSearchTypeKeyWordModel> SearchTypeKeyWordData { get; set; }
        bool ToggleMenuColor { get; set; }
        string LibraryToolTip { get; set; }
        bool ShowMenu { get; set; }
        bool ShowBreadCrumbMenu { get; set; }
        bool ShowBreadCrumbListBorder { get; set; }
        Dictionary<string, string[]> SelectedLibraryFilters { get; set; }
        /// <summary>
        /// Handlers receive the FilterMenuItemViewModel concerned, the same type the Filters
        /// collection holds.
        /// </summary>
        event EventHandler<FilterMenuItemViewModel> NotifyPresenter;
        SelectedItemMessenger Command { get; }
        ObservableCollection<weldaVo.iwFilePicker.FilterMenu.FilterMenuItemViewModel> Filters { get; set; }
        string SelectedLibrariesText { get; set; }
        string SelectedLibraryTitle { get; set; }
        /// <summary>
        /// One overload returns a single model for a search type and keyword. The other returns a
        /// list of models for a search type. GetSearchTypeKeyWordDefaultData returns one model for
        /// the type.
        /// </summary>
        IFilePickerToolBarSearchTypeKeyWordModel GetSearchTypeKeyWordData(weldaVo.iwFilePicker.SearchPanel.SearchType searchType, string keyWord);

        List<IFilePickerToolBarSearchTypeKeyWordModel> GetSearchTypeKeyWordData(weldaVo.iwFilePicker.SearchPanel.SearchType searchType);

        string GenerateBreadCrumbSearchResultLabel(weldaVo.iwFilePicker.SearchPanel.SearchType searchType, string searchText);

        IFilePickerToolBarSearchTypeKeyWordModel GetSearchTypeKeyWordDefaultData(weldaVo.iwFilePicker.SearchPanel.SearchType searchType);

        SearchType SetDefaultSelectedSearchType();
        /// <summary>
        /// The server and an untyped location are passed in with the search type, so the watermark
        /// text can vary with all three.
        /// </summary>
        string GenerateSearchTextBoxWaterMarkText(SearchType searchType, weldaVo.IWInterfaces.IWWeldaVoServer serverInstince, object location);
        void ServerInstanceSwitch();
        int ClickedIndex { get; set; }
        string SearchEventId { get; set; }
        string AdvancedSearchButtonText { get; set; }

        string GetRawSearchText(string searchText);

        weldaVo.IWInterfaces.IWWeldaVoServer ServerInstance { get; set; }

        double SearchTypePopUpHorizontalOffset { get; set; }
                
        Visibility AdvancedSearchSearchTypeSectionVisibility { get; set; }

    }
}
