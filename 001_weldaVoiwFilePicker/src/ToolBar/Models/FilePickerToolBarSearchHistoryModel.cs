/*
 * One search history entry, drawn with a fixed clock icon unless another path is set. Text, origin
 * and search type are all read from the wrapped search data model, falling back to "", Text and
 * Documents when it or its type model is missing. SearchEventId yields a new GUID on every read.
 */
using System;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.SearchPanel;

namespace weldaVo.iwFilePicker.ToolBar.Models
{
    public class FilePickerToolBarSearchHistoryModel : BindableSource, IFilePickerToolBarSearchHistoryModel
    {
        private string _imageSourceUrl = "../images/RecentHistory.png";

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

        public IFilePickerToolBarSearchDataModel SearchDataModel { get; set; }
        public string Value { get; set; }

        public string DisplayText
        {
            get
            {
                // Uses the search item's display text when a type was chosen, else the raw search
                // text.
                if (SearchDataModel == null) return "";
                if (SearchDataModel.SearchItem == null) return SearchDataModel.SearchText;
                return SearchDataModel.SearchItem.DisplaySearchText;
            }
        }

        public SearchFromType SearchFromType => SearchDataModel?.SearchFromType ?? SearchFromType.Text;

        public SearchType SearchType =>
            SearchDataModel != null && SearchDataModel.SearchByTypeModel != null
                ? SearchDataModel.SearchByTypeModel.Value
                : SearchType.Documents;

        /// <summary>
        /// Starts at -1 until a caller sets a position.
        /// </summary>
        public int ClickedIndex { get; set; } = -1;
        /// <summary>
        /// Two reads give two different ids, so read it once when one id must be reused.
        /// </summary>
        public string SearchEventId => Guid.NewGuid().ToString();

        public string SearchText
        {
            get
            {
                if (SearchDataModel != null) return SearchDataModel.SearchText;
                return "";
            }
        }
    }
}
