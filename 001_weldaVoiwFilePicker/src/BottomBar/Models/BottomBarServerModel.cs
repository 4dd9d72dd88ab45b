/*
 * Server entry for the bottom bar, whose automation help text always returns its URL.
 */
namespace weldaVo.iwFilePicker.BottomBar.Models
{
    public class BottomBarServerModel : IFilePickerBottomBarServerModel
    {
        #region Properties
        public string Url { get; set; }
        public string AutomationId { get; set; }
        public string AutomationHelpText { get { return Url; } }
        #endregion
    }
}
