/*
 * Contract for one advanced-search criterion control. It holds an id and criteria text, takes
 * child controls through Add, and raises events when the criterion, verb, value or text changes,
 * when it is removed, and when it is validated. It also raises FilterEventArgs events that let its
 * owner filter the criterion and verb lists.
 */
using weldaVo.iwFilePicker.AdvancedSearch.Controls;
using System;
using System.Windows.Data;

namespace weldaVo.iwFilePicker
{
  public interface IAdvancedSearchCtrl : IFilePickerCtrl
  {
    object Id { get; set; }
    string CriteriaText { get; set; }
    event EventHandler<object> SearchCriteriaChanged;
    event EventHandler<object> SearchVerbChanged;
    event EventHandler<object> Removed;
    event EventHandler<FilterEventArgs> SearchCriteriaFilter;
    event EventHandler<FilterEventArgs> SearchVerbsFilter;
    event EventHandler<AdvancedSearchValidationEventArgs> Validation;
    event EventHandler CriteriaTextChanged;
    event EventHandler ValueChanged;
    IAdvancedSearchMultiSelectCtrlPresenter MultiSelectCtrlPresenter { get; set; }
    void Add(IFilePickerCtrl ctrl);
    void RefreshDataView();
    void SetInitialFocus();
  }
}
