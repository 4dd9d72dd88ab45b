/*
 * Server entry with a settable URL and automation id and a read-only automation help text.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerBottomBarServerModel
    {
        string Url { get; set; }

        string AutomationId { get; set; }

        string AutomationHelpText { get; }
    }
}
