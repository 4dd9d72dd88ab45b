/*
 * Holds one entry of the advanced-search UI: an id, a verb, up to three values and display
 * settings. The same type serves both as a row and as each item in that row's SearchCriteria and
 * SearchVerbs lists. AdvancedSearchCtrl matches an item's FirstValue text against the combo box
 * text and its Id text against the row's id. Id, Verb, SearchCriteria, FirstValue, SecondValue,
 * Visible, RemoveButtonTooltips and ShowSearchCriteria store through BindableSource.SetField,
 * passing their own names; the other properties are plain auto-properties.
 */
using System.Collections.ObjectModel;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    public class AdvancedSearchCtrlViewModel : BindableSource
    {
        /// <summary>
        /// Starts as an empty collection, so a new entry always has a list that
        /// GetSearchCriteriaText can loop over. Assigning through the setter replaces the whole
        /// list.
        /// </summary>
        private ObservableCollection<AdvancedSearchCtrlViewModel> _searchCriteria = new ObservableCollection<AdvancedSearchCtrlViewModel>();
        private object _id;
        private bool _visible;
        private object _firstValue;
        private object _secondValue;
        private SearchVerb _searchVerb;
        private string _btnTooltips;
        /// <summary>
        /// Starts true, while Visible starts false.
        /// </summary>
        private bool _showSearchCriteria = true;
        public string SearchCriteriaWatermark { get; set; } = "Search or select";
        /// <summary>
        /// Starts as an empty string, whereas FirstValue and SecondValue start null.
        /// </summary>
        public object ThirdValue { get; set; } = string.Empty;
        public bool ShowRemoveButton { get; set; } = true;
        public double SearchCriteriaWaterMarkOpacity { get; set; } = 0.5;

        public object Id
        {
            get
            {
                return _id;
            }
            set
            {
                SetField(ref _id, value, nameof(Id));
            }
        }
        public SearchVerb Verb
        {
            get
            {
                return _searchVerb;
            }
            set
            {
                SetField(ref _searchVerb, value, nameof(Verb));
            }
        }

        public ObservableCollection<AdvancedSearchCtrlViewModel> SearchCriteria
        {
            get
            {
                return _searchCriteria;
            }
            set
            {
                SetField(ref _searchCriteria, value, nameof(SearchCriteria));
            }
        }

        /// <summary>
        /// Unlike SearchCriteria, this starts null and its setter does not go through SetField.
        /// </summary>
        public ObservableCollection<AdvancedSearchCtrlViewModel> SearchVerbs { get; set; }


        /// <summary>
        /// AdvancedSearchCtrl sorts criteria by this value and compares its ToString() text with
        /// the combo box text.
        /// </summary>
        public object FirstValue
        {
            get
            {
                return _firstValue;
            }
            set
            {
                SetField(ref _firstValue, value, nameof(FirstValue));
            }
        }

        public object SecondValue
        {
            get
            {
                return _secondValue;
            }
            set
            {
                SetField(ref _secondValue, value, nameof(SecondValue));
            }
        }

        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                SetField(ref _visible, value, nameof(Visible));
            }
        }

        public string RemoveButtonTooltips
        {
            get => _btnTooltips;
            set
            {
                SetField(ref _btnTooltips, value, nameof(RemoveButtonTooltips));
            }
        }

        public bool ShowSearchCriteria
        {
            get => _showSearchCriteria;
            set
            {
                SetField(ref _showSearchCriteria, value, nameof(ShowSearchCriteria));
            }
        }
    }
}
