/*
 * Disposable presenter for one advanced-search criterion. It holds the id, verb, text and values,
 * exposes its view, and takes delegates that decide which criteria and verbs pass. It can reset,
 * refresh its data view and load multi-select items from an ISearchTerm, and it raises events on
 * change and removal.
 */
using weldaVo.iwFilePicker.AdvancedSearch.Controls;
using System;

namespace weldaVo.iwFilePicker
{
  public interface IAdvancedSearchCtrlPresenter : IDisposable
  {
    string Id { get; set; }
    SearchVerb Verb { get; set; }
    string CriteriaText { get; set; }
    object[] Values { get; set; }
    bool SearchCriteriaVisible { get; set; }  
    object MultiSelectedItems { get; }
    void Reset();
    IAdvancedSearchCtrl View { get; }
    Func<object, object, bool> SearchCriteriaFilter { get; set; }
    Func<object, object, object, bool> SearchVerbsFilter { get; set; }
    void RefreshDataView();
    event EventHandler<object> SearchCriteriaChanged;
    event EventHandler<object> SearchVerbChanged;
    event EventHandler<string> SelectedItemsChanged;
    event EventHandler CriteriaTextChanged;
    event EventHandler<object> Removed;
    event EventHandler ValueChanged;
    void SetMultiSelectItems(ISearchTerm searchTerm);

  }
}
