/*
 * Contract for the toolbar presenter. It owns the toolbar view model, keeps navigation history and
 * breadcrumbs, and reports navigation, basic and advanced search, library filter selection and
 * search popup open or close through events. It is disposable, so whoever creates it must dispose
 * it.
 */
using System;
using System.Collections.Generic;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerToolBarPresenter : IDisposable
    {
        IFilePickerToolBarViewModel ViewModel { get; }
        event EventHandler<IFilePickerContainer> Navigate;
        event EventHandler<weldaVo.iwFilePicker.SearchPanel.SearchItem> DoSearch;
        event EventHandler<weldaVo.iwFilePicker.DataService.FilePickerAdvancedSearch> DoAdvancedSearch;

        /// <summary>
        /// Library filters travel as a map from a string key to an array of strings, the same shape
        /// as the view model's SelectedLibraryFilters property.
        /// </summary>
        event EventHandler<Dictionary<string, string[]>> SelectedLibraryFilters;
        event EventHandler<bool> SearchPopUpOpenedClosed;

        List<ISearchTerm> AdvancedSearchCriteria { get; }

        /// <summary>
        /// Turns a container and a list of search terms into a map from string keys to object
        /// values.
        /// </summary>
        Dictionary<string, object> GetAdvancedSearchCriteria(IFilePickerContainer container, List<ISearchTerm> searchCriteria);

        void AddHistory(IFilePickerContainer container);

        void ClearHistory();

        void ClearBreadCrumb();

        void SetUpBreadCrumb(object container, bool clearBeforeAdding = true);

        void AddOnWhereUsedDatabaseToLibraries(string db);

        /// <summary>
        /// Current has only a getter, while Location can also be set.
        /// </summary>
        IFilePickerContainer Current { get; }

        IFilePickerContainer Location { get; set; }

        weldaVo.IWInterfaces.OpenFormCallerType OpenFormCaller { get; set; }

        weldaVo.IWInterfaces.IWWeldaVoServer ServerInstance { get; set; }

        /// <summary>
        /// Write-only: there is no getter, so the value cannot be read back through this interface.
        /// </summary>
        weldaVo.iwFilePicker.SearchPanel.SearchItem BreadCrumbSearchData { set;}
        bool InSearchMode { get; }
        weldaVo.iwFilePicker.SearchPanel.SearchType SelectedSearchType { get; set; }

        bool InWorkSpace { get; }

        bool InClient { get; }

        bool InQuickLinks { get; }
    }
}
