/*
 * One search-by-type choice: a search type, its display text and an icon. The icon path can only
 * be written; each read turns it into a new relative Uri, or null when the path is null or blank.
 */
using System;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.SearchPanel;

namespace weldaVo.iwFilePicker.ToolBar.Models
{
    public class FilePickerToolBarSearchByTypeModel : BindableSource, IFilePickerToolBarSearchByTypeModel
    {
        private string _imageSourceUrl = "";
        private string _displayText = "";

        public string ImageSourceUrl
        {
            set => _imageSourceUrl = value;
        }

        public object ImageSource
        {
            get
            {
                if (_imageSourceUrl == null || _imageSourceUrl.Trim() == string.Empty) return null;
                var uri=new Uri(_imageSourceUrl, UriKind.Relative);
                return uri;
            }
        }

        public SearchType Value { get; set; }

        public string DisplayText
        {
            get => _displayText;
            // The only property here that raises change notification.
            set => SetField(ref _displayText, value);
        }
    }
}
