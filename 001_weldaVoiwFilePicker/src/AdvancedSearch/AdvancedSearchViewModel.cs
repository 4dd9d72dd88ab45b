/*
 * Backs the advanced search panel with localized button texts, the persisted flag for always using
 * advanced search, a fixed list of seven search languages and the position of the language
 * drop-down popup. Setting TabSearchItem rewrites the search button text, and setting
 * TabSearchType shows or hides language selection. Setting LanguageSelectionCount sets
 * LanguageCountVisibility, which then recalculates LanguagePopupHorizontalOffset, so the count,
 * its visibility and the popup offset move together. Some values are read through
 * FilePickerDataServiceBase on each access rather than held here: the advanced search flag, the
 * stored languages and the Windows menu drop alignment, which decides which of two offset slots is
 * used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.AdvancedSearch.Controls;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.TabBar;

namespace weldaVo.iwFilePicker.AdvancedSearch
{
    [ExcludeFromCodeCoverage]
    public class AdvancedSearchViewModel : BindableSource
    {
        /// <summary>
        /// Empty until set; SearchButtonText falls back to _searchText while this is null or empty.
        /// </summary>
        string _searchButtonText = string.Empty;
        /// <summary>
        /// Localized base search label, used alone or as the prefix of the tab-specific button
        /// text.
        /// </summary>
        readonly string _searchText = LocalizableResources.NATIVE_FILE_PICKER_SEARCH_LABEL;
        bool _searchButtonEnabled = true;
        TabBarSearchItem _tabSearchItem = null;
        /// <summary>
        /// Starts Collapsed, so the constructor's offset calculation picks the no-count values (-30
        /// or 215).
        /// </summary>
        Visibility _languageCountVisibility = Visibility.Collapsed;
        ObservableCollection<LanguageModel> _languages = new ObservableCollection<LanguageModel>();
        SearchType _tabSearchType = SearchType.None;
        int _languageSelectionCount = 0;
        /// <summary>
        /// Starts Hidden until TabSearchType is set to a type that allows language selection.
        /// </summary>
        Visibility _languageSelectionVisibility = Visibility.Hidden;
        /// <summary>
        /// Offset for drop alignment "1" while the language count is visible; also the starting
        /// value of the "1" slot.
        /// </summary>
        const double languagePopupHorizontalOffsetDefault = 185;
        const double languagePopupHorizontalOffsetZeroDefault = 0;
        /// <summary>
        /// Offset slot used when the drop alignment is anything but "1";
        /// LanguagePopupHorizontalOffset picks the slot on every get and set.
        /// </summary>
        private double _languagePopupHorizontalOffsetReadWindowsMenuDropAlignment = 0;
        private double _languagePopupHorizontalOffset = languagePopupHorizontalOffsetDefault;

        string _selectAllText = string.Empty;

        public string Title { get; set; }

        /// <summary>
        /// Has no backing field: reads and writes the persisted value through
        /// FilePickerDataServiceBase. The setter writes only when the value differs, but it raises
        /// the change notification every time.
        /// </summary>
        public bool UseAdvanceSearch
        {
            get
            {
                return FilePickerDataServiceBase.ReadUseAdvanceSearchValue();
            }
            set
            {
                if (FilePickerDataServiceBase.ReadUseAdvanceSearchValue() != value)
                {
                    FilePickerDataServiceBase.UpdateUseAdvanceSearchValue(value);
                }

                OnPropertyChanged(nameof(UseAdvanceSearch));
            }
        }

        public string SearchButtonText
        {
            get
            {
                if (!String.IsNullOrEmpty(_searchButtonText))
                    return _searchButtonText;
                return _searchText;
            }
            set
            {
                SetField(ref _searchButtonText, value, nameof(SearchButtonText));
            }
        }

        public bool SearchButtonEnabled
        {
            get => _searchButtonEnabled;
            set
            {
                SetField(ref _searchButtonEnabled, value, nameof(SearchButtonEnabled));
            }
        }

        /// <summary>
        /// Setting this also rebuilds SearchButtonText: a tab named "Documents" gives the search
        /// label, a space and "documents", and null restores the plain label. No notification is
        /// raised for TabSearchItem itself.
        /// </summary>
        public TabBarSearchItem TabSearchItem
        {
            get => _tabSearchItem;
            set
            {
                _tabSearchItem = value;
                SearchButtonText = _tabSearchItem == null ? _searchText : _searchText + " " + _tabSearchItem.Name.ToLower();
            }
        }

        public ObservableCollection<AdvancedSearchCtrlViewModel> ControlViewModes { get; set; }

        public Visibility LanguageSelectionVisibility
        {
            get => _languageSelectionVisibility;
            set
            {
                SetField(ref _languageSelectionVisibility, value, nameof(LanguageSelectionVisibility));
            }
        }

        /// <summary>
        /// Reads the flag from a new CAdvancedSearchCriteria on every access, so nothing is cached
        /// here.
        /// </summary>
        public bool IsLanguageSelection => new CAdvancedSearchCriteria().IsLanguageSelection;

        /// <summary>
        /// Assigned by hand rather than through SetField because of the side effect: 0 collapses
        /// the count and any other value makes it visible, which also recomputes the popup offset
        /// before this property's notification.
        /// </summary>
        public int LanguageSelectionCount
        {
            get => _languageSelectionCount;
            set
            {
                _languageSelectionCount = value;
                LanguageCountVisibility = _languageSelectionCount == 0 ? Visibility.Collapsed : Visibility.Visible;
                OnPropertyChanged(nameof(LanguageSelectionCount));
            }
        }

        /// <summary>
        /// Each set recomputes the popup offset from the new value, so the offset always matches
        /// the latest count visibility.
        /// </summary>
        public Visibility LanguageCountVisibility
        {
            get => _languageCountVisibility;
            set
            {
                _languageCountVisibility = value;
                CalculateLanguageDropDownPopupHorizontalOffset();
                OnPropertyChanged(nameof(LanguageCountVisibility));
            }
        }
        public ObservableCollection<LanguageModel> Languages
        {
            get => _languages;
            set
            {
                SetField(ref _languages, value, nameof(Languages));
            }
        }
        public int LanguageSelectionMode { get; set; }
        public string ClearValueButtonText { get; set; } = LocalizableResources.ADVANCED_SEARCH_CLEAR_VALS;
        public string ResetButtonText { get; set; } = LocalizableResources.ADVANCED_SEARCH_RESET_FORM;
        public string UseAdvSearchText { get; set; } = LocalizableResources.ADVANCED_SEARCH_ALWAYS_USE_AD_SEARCH;
        public string CancelButtonText { get; set; } = LocalizableResources.NATIVE_FILE_PICKER_CANCEL_LABEL;
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public string[] SelectedLanguages { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Fills Languages with seven entries whose Value is a two-letter language code, then sets
        /// the initial popup offset. The order of entries here is the order
        /// GetStoredSelectedLanguages returns.
        /// </summary>
        public AdvancedSearchViewModel()
        {
            SelectAllText = LocalizableResources.FILTER_ITEM_SELECT_ALL;
            Languages.Add(new LanguageModel { HeaderText = LocalizableResources.labelEnglishLanguage, Value = "en" });
            Languages.Add(new LanguageModel { HeaderText = LocalizableResources.labelSpanishLanguage, Value = "es" });
            Languages.Add(new LanguageModel { HeaderText = LocalizableResources.labelChineseLanguage, Value = "zh" });
            Languages.Add(new LanguageModel { HeaderText = LocalizableResources.labelJapaneseLanguage, Value = "ja" });
            Languages.Add(new LanguageModel { HeaderText = LocalizableResources.labelGermanLanguage, Value = "de" });
            Languages.Add(new LanguageModel { HeaderText = LocalizableResources.labelFrenchLanguage, Value = "fr" });
            Languages.Add(new LanguageModel { HeaderText = LocalizableResources.labelPortugueseLanguage, Value = "pt" });
            CalculateLanguageDropDownPopupHorizontalOffset();
        }

        /// <summary>
        /// Returns the entries of Languages whose Value is among the stored values, in Languages
        /// order; an empty Languages or an empty stored array gives an empty list. For example,
        /// stored {"de","en"} yields English then German, and a stored code repeated twice still
        /// yields its entry once.
        /// </summary>
        public List<LanguageModel> GetStoredSelectedLanguages()
        {
            var storedLanguages = FilePickerDataServiceBase.ReadAdvanceSearchLanguagesValues();
            var selectedLanguages = new List<LanguageModel>();

            if (Languages.Count == 0 || storedLanguages.Length == 0)
            {
                return selectedLanguages;
            }

            selectedLanguages.AddRange(Languages.Cast<LanguageModel>().Where(language => storedLanguages.Contains(language.Value)));
            return selectedLanguages;
        }

        /// <summary>
        /// Two slots keyed by ReadWindowsMenuDropAlignment(): "1" uses
        /// _languagePopupHorizontalOffset, anything else the other slot. The getter and setter each
        /// reread the alignment, so a value set under one alignment is not seen after the alignment
        /// changes.
        /// </summary>
        public double LanguagePopupHorizontalOffset
        {
            get => FilePickerDataServiceBase.ReadWindowsMenuDropAlignment() == "1"
                ? _languagePopupHorizontalOffset
                : _languagePopupHorizontalOffsetReadWindowsMenuDropAlignment;
            set
            {
                if (FilePickerDataServiceBase.ReadWindowsMenuDropAlignment() == "1")
                {
                    _languagePopupHorizontalOffset = value;
                }
                else
                {
                    _languagePopupHorizontalOffsetReadWindowsMenuDropAlignment = value;
                }
                OnPropertyChanged(nameof(LanguagePopupHorizontalOffset));
            }
        }

        /// <summary>
        /// Language selection is shown only when IsLanguageSelection is true and the type is not
        /// None, Folders or Clients; for example, Folders hides it even with language selection on.
        /// No notification is raised for TabSearchType itself.
        /// </summary>
        public SearchType TabSearchType
        {
            get => _tabSearchType;
            set
            {
                _tabSearchType = value;
                if (!IsLanguageSelection || _tabSearchType == SearchType.None || _tabSearchType == SearchType.Folders || _tabSearchType == SearchType.Clients)
                {
                    LanguageSelectionVisibility = Visibility.Hidden;
                }
                else
                {
                    LanguageSelectionVisibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Picks one of four fixed offsets from the alignment and the count visibility. An
        /// alignment other than "1" gives -30 with no count and -60 with a count; alignment "1"
        /// gives 215 and 185. The value goes through the property setter, so it lands in the slot
        /// for the current alignment and raises a notification.
        /// </summary>
        private void CalculateLanguageDropDownPopupHorizontalOffset()
        {
            if (FilePickerDataServiceBase.ReadWindowsMenuDropAlignment() != "1")
            {
                if (_languageCountVisibility == Visibility.Collapsed)
                {
                    LanguagePopupHorizontalOffset = -30;
                }
                else
                {
                    LanguagePopupHorizontalOffset = -60;
                }
            }
            else
            {
                if (_languageCountVisibility == Visibility.Collapsed)
                {
                    LanguagePopupHorizontalOffset = 215;
                }
                else
                {
                    LanguagePopupHorizontalOffset = languagePopupHorizontalOffsetDefault;
                }
            }
        }

        public string SelectAllText
        {
            get => _selectAllText;
            set
            {
                SetField(ref _selectAllText, value, nameof(SelectAllText));
            }
        }
    }

    /// <summary>
    /// One selectable language: HeaderText is the localized label, and Value is the code
    /// GetStoredSelectedLanguages matches against stored values.
    /// </summary>
    public class LanguageModel
    {
        public string HeaderText { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Left false for every entry the view model's constructor adds.
        /// </summary>
        public bool IsSelectAll { get; set; }
    }
}
