/*
 * Tree view node that wraps a breadcrumb model, with children of the same type forming a tree.
 * Text, image, font weight and enabled state are read-only here.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerToolBarBreadCrumbTreeViewItemModel
    {
        IFilePickerToolBarBreadCrumbModel BreadCrumbModel { get; set; }
        string BreadCrumbText { get; }
        object ImageSource {get;}
        ObservableCollection<IFilePickerToolBarBreadCrumbTreeViewItemModel> BreadCrumbTreeViewItemsChildren { get; set; }
        FontWeight BreadCrumbTextFontWeight { get; }
        bool IsEnabled { get; }
    }
}
