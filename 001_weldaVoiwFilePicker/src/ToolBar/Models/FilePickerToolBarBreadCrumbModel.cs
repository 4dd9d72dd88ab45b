/*
 * Holds one breadcrumb entry for the toolbar. When Container is set, text and icon come from that
 * object and the stored values are ignored; setters write only while Container is null. The icon
 * is chosen by mapping the container's image key to a relative image path, with folders of object
 * type 256 shown with the client image. Only ChevronRightVisibility raises change notification.
 */
using System;
using System.Windows;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.ToolBar.Models
{
    public class FilePickerToolBarBreadCrumbModel : BindableSource, IFilePickerToolBarBreadCrumbModel
    {
        private string _breadCrumbText = "";
        private Visibility _chevronRightVisibility;
        private Uri _imageSource;

        /// <summary>
        /// Deciding field for the whole class: when set, BreadCrumbText and ImageSource read from
        /// it and their setters do nothing.
        /// </summary>
        public object Container { get; set; }
        public string ImageKey { get; set; } = "";

        public string BreadCrumbTextHeader { get; set; }

        /// <summary>
        /// A file picker item gives its Name, or NonShortCutName when it is a shortcut; any other
        /// container or none falls back to the stored text.
        /// </summary>
        public string BreadCrumbText
        {
            get
            {
                if (Container == null) return _breadCrumbText;
                switch (Container)
                {
                    case IFilePickerItem filePickerItem:
                        return filePickerItem.IsShortCut ? filePickerItem.NonShortCutName : filePickerItem.Name;
                    default:
                        return _breadCrumbText;
                }
            }
            set
            {
                if (Container == null) _breadCrumbText = value;
            }
        }

        /// <summary>
        /// Reading this also sets ImageKey: to the container's key, or to BreadCrumbText when there
        /// is no container. For example key "imFolder" with object type 256 yields Client24.png,
        /// and any other type yields Folder.png. A key not listed leaves uri null. The setter casts
        /// to Uri, so only a Uri or null can be stored.
        /// </summary>
        public object ImageSource
        {
            get
            {
                if (Container != null)
                {
                    ImageKey = GetImageKey(Container);
                    var iwObject = GetWObject(Container);
                    if (string.IsNullOrEmpty(ImageKey)) return null;
                    Uri uri = null;
                    switch (ImageKey)
                    {
                        case "imDatabase":
                        case "ImgDatabase":
                            uri = new Uri("../images/Database24.png", UriKind.Relative);
                            break;
                        case "imMatters":
                        case "imWorkSpace":
                        case "imWorkspace":
                        case "ImgMatters":
                        case "ImgWorkSpace":
                        case "ImgWorkspace":
                        case "imWorkspaceShortcut":
                        case "ImgWorkspaceShortcut":
                            uri = new Uri("../images/matter.png", UriKind.Relative);
                            break;
                        case "imFolder":
                        case "ImgFolder":
                            if (iwObject != null && (int)iwObject.ObjectType == 256)
                            {
                                uri = new Uri("../images/Client24.png", UriKind.Relative);
                                break;
                            }

                            uri = new Uri("../images/Folder.png", UriKind.Relative);
                            break;
                        case "imClient":
                        case "ImgClient":
                            uri = new Uri("../images/Client24.png", UriKind.Relative);
                            break;
                        case "imCategory":
                        case "ImgCategory":
                            uri = new Uri("../images/Categories24.png", UriKind.Relative);
                            break;
                        case "imTab":
                            uri = new Uri("../images/TabFolder24.png", UriKind.Relative);
                            break;

                        case "imSearch":
                            uri = new Uri("../images/SearchFolder24.png", UriKind.Relative);
                            break;
                    }

                    return uri;
                }
                ImageKey = BreadCrumbText;
                return _imageSource;
            }
            set
            {
                if (Container == null) _imageSource = (Uri) value;
            }
        }

        /// <summary>
        /// An item is matched before a container; a null or whitespace key gives "", which makes
        /// ImageSource return null.
        /// </summary>
        private static string GetImageKey(object container)
        {
            var ret = "";
            switch (container)
            {
                case IFilePickerItem filePickerItem when filePickerItem.ImageKey != null &&
                                                filePickerItem.ImageKey.Trim() != string.Empty:
                    ret = filePickerItem.ImageKey;
                    break;
                case IFilePickerContainer filePickerContainer when filePickerContainer.ImageKey != null &&
                                                        filePickerContainer.ImageKey.Trim() != string.Empty:
                    ret = filePickerContainer.ImageKey;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Uses the same guards as GetImageKey, so an object is returned only when the image key is
        /// not blank.
        /// </summary>
        private static weldaVo.IWInterfaces.IWObject GetWObject(object container)
        {
            weldaVo.IWInterfaces.IWObject wObject = null;
            switch (container)
            {
                case IFilePickerItem filePickerItem when filePickerItem.ImageKey != null &&
                                                filePickerItem.ImageKey.Trim() != string.Empty:
                    wObject = filePickerItem.WObject;
                    break;
                case IFilePickerContainer filePickerContainer when filePickerContainer.ImageKey != null &&
                                                        filePickerContainer.ImageKey.Trim() != string.Empty:
                    wObject = filePickerContainer.WObject;
                    break;
            }

            return wObject;
        }


        /// <summary>
        /// Evaluates ImageSource again on each read, which also refreshes ImageKey.
        /// </summary>
        public Visibility ImageVisibility => ImageSource == null ? Visibility.Collapsed : Visibility.Visible;

        public FontWeight BreadCrumbTextFontWeight { get; set; } = FontWeights.Normal;

        public Visibility ChevronRightVisibility
        {
            get => _chevronRightVisibility;
            set => SetField(ref _chevronRightVisibility, value);
        }

        public string AutomationId { get; set; }
        public string AutomationHelpText { get; set; }
        public bool IsEnabled { get; set; } = true;
    }
}
