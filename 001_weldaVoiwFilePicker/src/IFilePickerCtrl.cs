/*
 * Base control contract extended by several control interfaces: data context plus automation id
 * and help text.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerCtrl
    {
        object DataContext { get; set; }

        string AutomationId { get; set; }

        string AutomationHelpText { get; set; }
    }
}
