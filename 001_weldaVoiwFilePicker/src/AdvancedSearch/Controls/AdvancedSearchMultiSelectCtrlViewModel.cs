/*
 * View model for the multi-select search control: each setter stores its value and raises the base
 * class's property-change notification. It holds labels, radio-button states, visibility flags and
 * the current selection. Where the selection lives depends on Verb: a single record in
 * _selectedValue for Is, and a list in SelectedItems for IsOneOf. UpdateSelectedValue writes the
 * selection and ListSelectedValues reads it back as a list. TextContainsText also feeds FirstValue
 * while the verb is Contains.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    public class AdvancedSearchMultiSelectCtrlViewModel : AdvancedSearchCtrlViewModel, IAdvancedSearchMultiSelectCtrlViewModel
    {
        private string _searchTypeText = string.Empty;
        private string _containRadioButtonText = string.Empty;
        private string _startsWithRadioButtonText = string.Empty;
        private bool _containsRadioButtonIsChecked = true;
        private bool _startsWithRadioButtonIsChecked = false;
        private string _searchText = string.Empty;
        private bool _isEnabled = true;

        /// <summary>
        /// Initial caption of the select-values button, applied in the constructor.
        /// </summary>
        private const string _defaultSelectedButtonText = "Select values...";

        private string _selectValuesButtonText;
        private string _dataTypeText = string.Empty;
        private Visibility _recordsListBoxVisibility = Visibility.Collapsed;
        /// <summary>
        /// Starts Hidden, which makes the control's SetInitialFocus defer focus to the combo box
        /// instead of the select-values button.
        /// </summary>
        private Visibility _isOneOf = Visibility.Hidden;
        private Visibility _textContains = Visibility.Hidden;
        private string _textContainsText = string.Empty;

        /// <summary>
        /// -1 means no item is selected, following the usual Selector convention.
        /// </summary>
        private int _selectedIndex = -1;

        private string _isWeldavoComboBoxWaterMarkText = string.Empty;
        private bool _isWeldavoComboBoxEnabled = true;

        private string _conWeldavoTextBoxWaterMarkText = string.Empty;
        private bool _conWeldavoTextBoxEnabled = true;
        
        /// <summary>
        /// Holds the IsOneOf selection as an untyped list; ListSelectedValues casts every element
        /// to the record interface.
        /// </summary>
        public IList SelectedItems { get; set; }

        public AdvancedSearchMultiSelectCtrlViewModel()
        {
            SelectValuesButtonText = _defaultSelectedButtonText;
            SearchTypeText = "Search type:";
            ContainsReadioButtonText = "Contains";
            StartsWithRadioButtonText = "Starts with";
            ContainsRadioButtonIsChecked = true;
            StartsWithRadioButtonIsChecked = false;
        }

        /// <summary>
        /// Writes the backing field directly, so no SelectedValue change notification is raised.
        /// Verbs other than Is and IsOneOf leave the state unchanged.
        /// </summary>
        public void UpdateSelectedValue(object value)
        {
            if (Verb == SearchVerb.Is)
            {
                // Under Is, the multi-selection is always reset to an empty list.
                SelectedItems = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
                // Only a List of the record interface matches here; a list of three records keeps
                // the first one, and an empty list gives null. A list of any other type, a
                // non-record value or null all give null.
                if (value is List<IAdvancedSearchMultiSelectWndwRecordModel> records)
                    _selectedValue = records.Count == 0 ? null : records[0] ;

                else if (value is IAdvancedSearchMultiSelectWndwRecordModel record)
                    _selectedValue = record;
                else
                    _selectedValue = null;
            }

            else if (Verb == SearchVerb.IsOneOf)
            {
                // Under IsOneOf, the single selection is dropped and the given list instance is
                // stored as is, so later changes to that list show through SelectedItems.
                _selectedValue = null;
                if (value is IList records)
                    SelectedItems = records;

                else
                    SelectedItems = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
            }

        }
       

        #region Props

        public string SelectValuesButtonText
        {
            get { return _selectValuesButtonText; }
            set
            {
                _selectValuesButtonText = value;
                OnPropertyChanged(nameof(SelectValuesButtonText));
            }
        }

        public string DataTypeText
        {
            get { return _dataTypeText; }
            set
            {
                _dataTypeText = value;
                OnPropertyChanged(nameof(DataTypeText));
            }
        }

        public string SearchTypeText
        {
            get { return _searchTypeText; }
            set
            {
                _searchTypeText = value;
                OnPropertyChanged(nameof(SearchTypeText));
            }
        }

        public string ContainsReadioButtonText
        {
            get { return _containRadioButtonText; }
            set
            {
                _containRadioButtonText = value;
                OnPropertyChanged(nameof(ContainsReadioButtonText));
            }
        }

        public string StartsWithRadioButtonText
        {
            get { return _startsWithRadioButtonText; }
            set
            {
                _startsWithRadioButtonText = value;
                OnPropertyChanged(nameof(StartsWithRadioButtonText));
            }
        }

        public bool ContainsRadioButtonIsChecked
        {
            get { return _containsRadioButtonIsChecked; }
            set
            {
                _containsRadioButtonIsChecked = value;
                OnPropertyChanged(nameof(ContainsRadioButtonIsChecked));
            }
        }

        public bool StartsWithRadioButtonIsChecked
        {
            get { return _startsWithRadioButtonIsChecked; }
            set
            {
                _startsWithRadioButtonIsChecked = value;
                OnPropertyChanged(nameof(StartsWithRadioButtonIsChecked));
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        private bool _displaySpinner;
        public bool DisplaySpinner
        {
            get { return _displaySpinner; }
            set
            {
                _displaySpinner = value;
                OnPropertyChanged(nameof(DisplaySpinner));
            }
        }

        private Visibility _spinnerVisiblity;
        public Visibility SpinnerVisibility
        {
            get { return _spinnerVisiblity; }
            set
            {
                _spinnerVisiblity = value;
                OnPropertyChanged(nameof(SpinnerVisibility));
            }
        }

        public Visibility RecordsListBoxVisibility
        {
            get { return _recordsListBoxVisibility; }
            set
            {
                _recordsListBoxVisibility = value;
                OnPropertyChanged(nameof(RecordsListBoxVisibility));
            }
        }

        public Visibility IsOneOf
        {
            get { return _isOneOf; }
            set
            {
                _isOneOf = value;
                OnPropertyChanged(nameof(IsOneOf));
            }
        }

        public Visibility TextContains
        {
            get { return _textContains; }
            set
            {
                _textContains = value;
                OnPropertyChanged(nameof(TextContains));
            }
        }

        private Visibility _is;
        public Visibility Is
        {
            get { return _is; }
            set
            {
                _is = value;
                OnPropertyChanged(nameof(Is));
            }
        }

        /// <summary>
        /// The text is copied into FirstValue only while the verb is Contains; under other verbs,
        /// only the text is stored.
        /// </summary>
        public string TextContainsText
        {
            get { return _textContainsText; }
            set
            {
                _textContainsText = value;
                if (Verb == SearchVerb.Contains)
                    FirstValue = value;
                OnPropertyChanged(nameof(TextContainsText));
            }
        }

        /// <summary>
        /// Also assigned by UpdateSelectedValue, which bypasses the notifying setter.
        /// </summary>
        private object _selectedValue;
        public object SelectedValue
        {
            get { return _selectedValue; }
            set
            {
                _selectedValue = value;
                OnPropertyChanged(nameof(SelectedValue));
            }
        }
        
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                OnPropertyChanged(nameof(SelectedIndex));
            }
        }

        public string IsWeldavoComboBoxWaterMarkText
        {
            get { return _isWeldavoComboBoxWaterMarkText; }
            set
            {
                _isWeldavoComboBoxWaterMarkText = value;
                OnPropertyChanged(nameof(IsWeldavoComboBoxWaterMarkText));
            }
        }

        public bool IsWeldavoComboBoxEnabled
        {
            get { return _isWeldavoComboBoxEnabled; }
            set
            {
                _isWeldavoComboBoxEnabled = value;
                OnPropertyChanged(nameof(IsWeldavoComboBoxEnabled));
            }
        }

        public string ConWeldavoTextBoxWaterMarkText
        {
            get { return _conWeldavoTextBoxWaterMarkText; }
            set
            {
                _conWeldavoTextBoxWaterMarkText = value;
                OnPropertyChanged(nameof(ConWeldavoTextBoxWaterMarkText));
            }
        }

        public bool ConWeldavoTextBoxEnabled
        {
            get { return _conWeldavoTextBoxEnabled; }
            set
            {
                _conWeldavoTextBoxEnabled = value;
                OnPropertyChanged(nameof(ConWeldavoTextBoxEnabled));
            }
        }

        /// <summary>
        /// Plain flags with no change notification, so UI bindings will not update when they
        /// change.
        /// </summary>
        public bool VerbChanged { get; set; }
        public bool SelectedValueChanged { get; set; }

        /// <summary>
        /// Builds a new list on each read. Under Is, a record selection gives a one-element list,
        /// and anything else falls through to an empty list. Under IsOneOf, a null SelectedItems
        /// gives an empty list. Any other verb always gives an empty list.
        /// </summary>
        public List<IAdvancedSearchMultiSelectWndwRecordModel> ListSelectedValues
        {
            get
            {
                var result = new List<IAdvancedSearchMultiSelectWndwRecordModel>();

                if (Verb == SearchVerb.Is)
                {
                    if (SelectedValue is IAdvancedSearchMultiSelectWndwRecordModel record)
                    {
                        result.Add(record);
                        return result;
                    }
                }
                if (Verb == SearchVerb.IsOneOf)
                {
                    if (SelectedItems != null)
                        result = SelectedItems.Cast<IAdvancedSearchMultiSelectWndwRecordModel>().ToList();

                }
                return result;
            }
        }

        #endregion
    }
}
