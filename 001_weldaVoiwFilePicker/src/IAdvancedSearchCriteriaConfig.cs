/*
 * Reports the container type, a language-selection flag, and the default and available search
 * criteria as strings.
 */
using System.Collections.Generic;

namespace weldaVo.iwFilePicker
{
  public interface IAdvancedSearchCriteriaConfig
  {
    string GetContainerType();
    bool IsLanguageSelection { get;}
    List<string> GetDefaultSearchCriteria();
    List<string> GetAvailableSearchCriteria();
  }
}
