/*
 * Lets an advanced-search view set its initial keyboard focus.
 */
namespace weldaVo.iwFilePicker
{
  public interface IAdvancedSearchCtrlView
  {
    void SetInitialFocus();
  }
}
