/*
 * Model for one breadcrumb entry: the container it points to, its text and image, chevron
 * visibility, font weight, enabled state, and automation id and help text. ImageSource and
 * ImageVisibility have only getters, while ImageKey can be set.
 */
using System.Windows;
using System.Windows.Media;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerToolBarBreadCrumbModel
    {
        object Container { get; set; }
        string BreadCrumbText { get; set; }
        object ImageSource {get;}
        Visibility ImageVisibility { get; }
        Visibility ChevronRightVisibility { get; set; }
        FontWeight BreadCrumbTextFontWeight { get; set; }
        bool IsEnabled { get; set; }
        string ImageKey { get; set; }
        string AutomationId { get; set; }
        string AutomationHelpText { get; set; }
    }
}
