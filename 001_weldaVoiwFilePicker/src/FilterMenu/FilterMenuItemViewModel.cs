using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.FilterMenu
{
    [ExcludeFromCodeCoverage]
    public partial class FilterMenuItemViewModel : BindableSource
    {
        #region Constructor/Destructor
        /// <summary>
        /// Chains to the four-argument constructor first, so the command and source list are set
        /// after whatever that constructor does.
        /// </summary>
        public FilterMenuItemViewModel(Filter filter, SelectedItemMessenger _cmd, IFilePickerContainer currentContainer = null) : this(filter, _cmd, currentContainer, null)
        {
            MenuItemCommand = new DelegateCommand(ExecuteCommand);
            _sourceFilters = new ObservableCollection<FilterMenuItemViewModel>();
        }

        /// <summary>
        /// Convert boolean values to a localized yes/no text
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>string</returns>
        private static string ConvertBoolValue(bool value)
        {
            // Yes and No come from localized resources, so the text follows the UI language.
            return value ? LocalizableResources.IDS_YES : LocalizableResources.IDS_NO;            
        }
        #endregion

        #region Conversation member Functions
        /// <summary>
        /// Sends this item through the shared messenger; the menu view model then updates selection
        /// and notifies the presenter.
        /// </summary>
        public void ExecuteCommand()
        {
            FilterByCmd?.Execute(this);
            OnPropertyChanged();
        }
        #endregion      

        #region Private Members
        FilterMenuItemViewModel _selectedListBoxItem;
        string _searchText;
        bool _isSelected;
        bool _isRadioButtonSelected;
        string _label;
        object _filterId;
        readonly string _name;
        bool _showclientList;
        bool _showClassList;
        bool _enableOrDisableListBox;
        DateTime _fromDate;
        DateTime _toDate;
        readonly SelectedItemMessenger _filterByCmd;
        bool _showAuthorList;
        ObservableCollection<FilterMenuItemViewModel> _sourceFilters;
        readonly IFilePickerContainer _filePickerContainer;
        FilterContainerType _filterContainerType;
        string _textSourceSearchText;
        string _weldaVoNoRecordsMessage;

        public string TextSourceSearchText
        {
            get => _textSourceSearchText;
            set => SetField(ref _textSourceSearchText, value);
        }

        public ObservableCollection<FilterMenuItemViewModel> SourceFilters
        {
            get => _sourceFilters;
            set => SetField(ref _sourceFilters, value);
        }

        public ICommand MenuItemCommand { get; set; }
        #endregion

        #region Public Members
        /// <summary>
        /// Gets Source Hit Selection command.
        /// </summary>
        public SelectedItemMessenger FilterByCmd
        {
            get
            {
                return _filterByCmd;
            }
        }

        /// <summary>
        /// Gets Filter Name
        /// </summary>
        public string FilterName
        {
            get
            {
                return _name;
            }
            // The setter discards the value; the name can only come from the constructor.
            set
            {

            }
        }

        /// <summary>
        /// Every type-based flag below reads RootFilter, so it must be set before any of them are
        /// accessed.
        /// </summary>
        public FilterType FilterType => this.RootFilter.Type;

        public FilterClickSource FilterClickSource { get; set; }

        /// <summary>
        /// Gets parent name
        /// </summary>
        public string ParentName => RootFilterViewModel?.FilterName;
        
        /// <summary>
        /// Gets the value about item is divider or not
        /// </summary>
        public bool IsDivider => RootFilter.IsDivisor;

        /// <summary>
        /// Gets the value about item is parent or not
        /// </summary>
        public bool IsParent => Filters.Count > 0;

        /// <summary>
        /// Gets the value about item is TextOnly or not
        /// </summary>
        public bool IsTextOnly => this.RootFilter.IsTextOnly;

        /// <summary>
        /// Gets automation id
        /// </summary>
        public string AutomationId
        {
            // With no name a new Guid is produced on every read, so the automation id is not
            // stable across reads.
            get => FilterName ?? Guid.NewGuid().ToString();
            set
            {
            }
        }

        /// <summary>
        /// Gets help text for option
        /// </summary>
        public string AutomationHelpText
        {
            get
            {
                return AutomationId;
            }
        }

        /// <summary>
        /// Gets the value about item is MessageOnly or not
        /// </summary>
        public bool IsMessageOnly => this.RootFilter.IsMessageOnly;

        /// <summary>
        /// Gets or sets filter Id
        /// </summary>
        public object FilterId
        {
            get { return _filterId; }
            set { SetField(ref _filterId, value); }
        }

        /// <summary>
        /// value of the filer displayed.
        /// </summary>
        public string FilterLabel { get; set; }

        public DateTime DatePickerStartDate
        {
            get
            {
                return _fromDate;
            }
            set
            {
                // Shares the backing field with SelectedFromDate but does not execute FilterByCmd,
                // so setting it updates the start date without triggering a filter.
                SetField(ref _fromDate, value);
            }
        }


        /// <summary>
        /// Search containers get 30 days first, even for extended date sources; other extended date
        /// sources get 6 months, everything else 30 days. For example on 15 March a search
        /// container starts on 14 February.
        /// </summary>
        private DateTime GetStartDate()
        {
            //search containers use 30 days by default
            if (_filePickerContainer is IFilePickerSearch)
                return DateTime.Now.Date.AddDays(-30);

            //set date to six months only for extended date source options
            if (FilterType == FilterType.ExtendedDateSource)
                return DateTime.Now.Date.AddMonths(-6);

            return DateTime.Now.Date.AddDays(-30);
        }

        /// <summary>
        /// Get filter data type
        /// </summary>
        public FilterDataType FilterDataType { get; set; }


        public DateTime DatePickerEndDate { get; set; }

        /// <summary>
        /// Gets the value about item is single select enable or not
        /// </summary>
        public bool IsSingleSelect => this.RootFilter.IsSingleSelect;

        /// <summary>
        /// Gets the value about item is IsCommand enable or not
        /// </summary>
        public bool IsCommand => this.RootFilter.IsCommand;
        
        public FilteredColumnDataTypes FilteredColumnDataTypes => this.RootFilter.FilteredColumnDataTypes;

        public bool IsColumnBased => this.RootFilter.IsColumnBased;

        /// <summary>
        /// Gets the value about to keep menu open while edit the selected option
        /// </summary>
        public bool StaysOpenOnEdit => ((IsSingleSelect == false && IsCommand == false) || this.FilterType == FilterType.DateSource 
            || this.FilterType == FilterType.ExtendedDateSource || IsSource || IsTextSource);

        /// <summary>
        /// Gets or sets value about Class show or not.
        /// </summary>
        public bool DisplayClassLookUpList
        {
            get { return _showClassList; }
            set { SetField(ref _showClassList, value); }
        }

        /// <summary>
        /// Gets or sets value about Author show or not.
        /// </summary>
        public bool DisplayAuthorLookUpList
        {
            get
            {
                return _showAuthorList;
            }
            set { SetField(ref _showAuthorList, value); }
        }

        /// <summary>
        /// Gets or sets value about Enable or Disable List Box
        /// </summary>
        public bool EnableFilterList
        {
            get { return _enableOrDisableListBox; }
            set { SetField(ref _enableOrDisableListBox, value); }
        }

        /// <summary>
        /// Gets or sets value about Client show or not.
        /// </summary>
        public bool DisplayClientLookUpList
        {
            get { return _showclientList; }
            set { SetField(ref _showclientList, value); }
        }

        /// <summary>
        /// Gets the value about item is ShowDateRange enable or not
        /// </summary>
        public bool ShowDateRange => this.RootFilter.ShowDateRange;

        /// <summary>
        /// Gets the value about item is child only or not
        /// </summary>
        public bool IsChildOnly => this.RootFilter.IsChildOnly;

        /// <summary>
        /// Gets the value about item is SelectAll
        /// </summary>
        public bool IsSelectAll => this.RootFilter.IsSelectAll;

        /// <summary>
        /// Gets the value about item is DateSource or not
        /// </summary>
        public bool IsDateSource => this.RootFilter.IsDateSource;

        public bool IsOptionalFilterType { get; set; }

        /// <summary>
        /// Gets the value about item is Reset or not
        /// </summary>
        public bool IsReset => this.RootFilter.IsReset;

        /// <summary>
        /// Gets the value about item is Clear or not
        /// </summary>
        public bool IsClear => this.RootFilter.IsClear;

        /// <summary>
        /// Gets the value about item is TopFive or not
        /// </summary>
        public bool IsTopFive => this.RootFilter.IsTopFive;

        /// <summary>
        /// Gets the value about item is Source or not
        /// </summary>
        public bool IsSource => this.RootFilter.IsSource;

        public string WeldaVoNoRecordsMessage
        {
            get
            {
                return _weldaVoNoRecordsMessage;
            }
            set
            {
                SetField(ref _weldaVoNoRecordsMessage, value);
            }
        }
        /// <summary>
        /// Gets the value about item is TextSource or not
        /// </summary>
        public bool IsTextSource => this.RootFilter.IsTextSource;

        /// <summary>
        /// Gets the value about item is source search parent or not
        /// </summary>
        public bool IsSourceSearchParent => this.RootFilter.IsSourceSearchParent;

        /// <summary>
        /// Gets or sets the value about item is default or not
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Gets or sets search text.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                // Every keystroke that sets the text re-runs the filter through the messenger,
                // before the change notification fires.
                FilterByCmd?.Execute(this);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns Root Filter
        /// </summary>
        public Filter RootFilter { get; }

        /// <summary>
        /// Returns Sub Filters.
        /// </summary>
        public ObservableCollection<FilterMenuItemViewModel> Filters { get; }

        /// <summary>
        /// Returns parent Filter ViewModel.
        /// </summary>
        public FilterMenuItemViewModel RootFilterViewModel { get; set; }

        /// <summary>
        /// Get or set radio button selection.
        /// </summary>
        public bool IsRadioButtonSelected
        {
            get { return _isRadioButtonSelected; }
            set { SetField(ref _isRadioButtonSelected, value); }
        }

        /// <summary>
        /// Get or set IsSelected state.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetField(ref _isSelected, value); }
        }

        /// <summary>
        /// Gets Selected child item.
        /// </summary>
        public FilterMenuItemViewModel SelectedListBoxItem
        {
            get { return _selectedListBoxItem; }
            set
            {
                SetField(ref _selectedListBoxItem, value);
                // Null selections are not sent, so clearing the list box does not trigger a
                // filter.
                if (FilterByCmd != null && value != null)
                    FilterByCmd.Execute(value);
            }
        }

        /// <summary>
        /// Gets or sets selected label.
        /// </summary>
        public string SelectedLabel
        {
            get { return _label; }
            set
            {
                // Null is ignored, so the label cannot be cleared by assigning null.
                if (value == null) return;
                SetField(ref _label, value);
            }
        }

        /// <summary>
        ///  Gets or sets Date Source item.
        /// </summary>
        public DateTime SelectedFromDate
        {
            get { return _fromDate; }
            set
            {
                SetField(ref _fromDate, value);
                // Each date change runs the filter immediately; setting both dates runs it twice.
                FilterByCmd?.Execute(this);
            }
        }
        /// <summary>
        ///  Gets or sets Date Source item.
        /// </summary>
        public DateTime SelectedToDate
        {
            get { return _toDate; }
            set
            {
                SetField(ref _toDate, value);
                FilterByCmd?.Execute(this);
            }
        }

        /// <summary>
        ///  value Id for Column Based Filter Data.
        /// </summary>
        public string ColumnBasedFilterJsonValueId { get; set; }
        public FilterContainerType FilterContainerType
        {
            get
            {
                return _filterContainerType;
            }
            set
            {
                SetField(ref _filterContainerType, value);
            }
        }

        public bool SetClearTextHorizontalLeft
        {
            get
            {
                // Clear aligns left only among siblings that have no named TopFive entry; without
                // a parent or siblings it stays false.
                if (IsClear && RootFilterViewModel != null && RootFilterViewModel.Filters != null && RootFilterViewModel.Filters.Count > 0)
                {
                    foreach (FilterMenuItemViewModel otherFilter in RootFilterViewModel.Filters)
                    {
                        if (otherFilter.IsTopFive && !string.IsNullOrEmpty(otherFilter.FilterName))
                            return false;
                    }
                    return true;
                }
                return false;
            }
           
        }
        
        /// <summary>
        /// Gets or sets filter order.
        /// </summary>
        public int Order { get; set; }
        /// <summary>
        /// Initial Default Start Date to Display
        /// </summary>
        public DateTime InitialStartDate => GetStartDate();

        /// <summary>
        /// Initial Default End Date to Display
        /// </summary>
        public static DateTime InitialEndDate => DateTime.Now.Date;

        /// <summary>
        /// Initial value will also display this value, hence only considered default value if it is changed from this default.
        /// </summary>
        public bool ValueChanged { get; set; }
        /// <summary>
        /// Retained the original date selection if the selected outside the min date and max date preferences.
        /// </summary>
        public bool DatePickerRevert { get; set; }

        /// <summary>
        /// Indicate that Menu Item is enabled
        /// </summary>
        public bool IsEnabled { get; set; }

        public string InputGestureText { get; set; }
        #endregion
    }
}
