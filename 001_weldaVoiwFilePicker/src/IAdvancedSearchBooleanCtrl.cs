/*
 * Adds a parameterless ValueChanged event to IFilePickerCtrl.
 */
using System;

namespace weldaVo.iwFilePicker
{
  public interface IAdvancedSearchBooleanCtrl : IFilePickerCtrl
  {
    event EventHandler ValueChanged;
  }
}
