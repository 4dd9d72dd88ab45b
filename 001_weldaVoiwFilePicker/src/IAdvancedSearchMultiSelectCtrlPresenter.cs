/*
 * Disposable presenter for a multi-select criterion. It owns a view model, reports the selected
 * items and raises an event when they change. It can set up, clear, enable and focus its view.
 */
using weldaVo.iwFilePicker.AdvancedSearch.Controls;
using System;

namespace weldaVo.iwFilePicker
{
  public interface IAdvancedSearchMultiSelectCtrlPresenter:IDisposable
  {
    IAdvancedSearchMultiSelectCtrlViewModel ViewModel { get; set; }
    object MultiSelectedItems { get; }
    event EventHandler SelectedItemsChanged;
    void SetUpSelectedItem(string text = "");
    void ClearCtrl();
    void SetUpView();
    void Enable(bool enable, string text = "");

    void SetInitialFocus();
  }
}
