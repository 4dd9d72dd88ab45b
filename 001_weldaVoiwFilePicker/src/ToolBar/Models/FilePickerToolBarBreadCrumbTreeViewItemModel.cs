/*
 * Adapts a breadcrumb model to a tree view node. Each read-only value is read from the wrapped
 * model when it exists and otherwise falls back to a default: empty text, no image, normal weight,
 * enabled. Children start as an empty collection that can be replaced.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace weldaVo.iwFilePicker.ToolBar.Models
{
    public class FilePickerToolBarBreadCrumbTreeViewItemModel : IFilePickerToolBarBreadCrumbTreeViewItemModel
    {
        private IFilePickerToolBarBreadCrumbModel _breadCrumbModel;

        private ObservableCollection<IFilePickerToolBarBreadCrumbTreeViewItemModel> _breadCrumbTreeViewItemsChildren =
            new ObservableCollection<IFilePickerToolBarBreadCrumbTreeViewItemModel>();

        public IFilePickerToolBarBreadCrumbModel BreadCrumbModel
        {
            get => _breadCrumbModel;
            set => _breadCrumbModel = value;
        }

        public string BreadCrumbText => _breadCrumbModel == null ? "" : _breadCrumbModel.BreadCrumbText;

        public object ImageSource => _breadCrumbModel?.ImageSource;

        public ObservableCollection<IFilePickerToolBarBreadCrumbTreeViewItemModel> BreadCrumbTreeViewItemsChildren
        {
            get => _breadCrumbTreeViewItemsChildren;
            set => _breadCrumbTreeViewItemsChildren = value;
        }

        public FontWeight BreadCrumbTextFontWeight =>
            _breadCrumbModel?.BreadCrumbTextFontWeight ?? FontWeights.Normal;

        /// <summary>
        /// With no wrapped model the node counts as enabled.
        /// </summary>
        public bool IsEnabled => _breadCrumbModel?.IsEnabled ?? true;
    }
}
