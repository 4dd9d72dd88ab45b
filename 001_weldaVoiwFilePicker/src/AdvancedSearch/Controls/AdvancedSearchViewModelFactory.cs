/*
 * Builds and caches the criteria lists shown in the advanced search panel, one per search type. It
 * also builds the per-criterion view models for text, numeric, boolean, date and multi-select
 * controls. Each list is created on first request from the criteria configuration for its type and
 * stays in a static field until CaptionInfos is set or ResetSearchCriteriaViewModels runs. Control
 * view models take their SearchCriteria from the current SearchType, so SearchType should be set
 * before they are built. Captions come from GetSearchCriteriaCaptionById, which tries fixed ids,
 * then caption infos, then default labels, and finally falls back to the raw id.
 */
using weldaVo.iwFilePicker.DataService;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.Common;
using weldaVo.Common.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    #region AdvancedSearchViewModelFactory

    public static class AdvancedSearchViewModelFactory
    {
        #region Implementation

        /// <summary>
        /// Backing field for CaptionInfos; it is not read until a caption lookup runs.
        /// </summary>
        private static IWCaptionInfos _captionInfos;
        /// <summary>
        /// Per-type caches, all shared process-wide. Null means the list has not been built yet, or
        /// was dropped by a reset.
        /// </summary>
        private static ObservableCollection<AdvancedSearchCtrlViewModel> DocSearchCriteriaViewModel { get; set; }=null;
        private static ObservableCollection<AdvancedSearchCtrlViewModel> EmailSearchCriteriaViewModel { get; set; } =null;
        private static ObservableCollection<AdvancedSearchCtrlViewModel> DocAndEmailSearchCriteriaViewModel { get; set; } =null;
        private static ObservableCollection<AdvancedSearchCtrlViewModel> WorkspaceSearchCriteriaViewModel { get; set; } =null;
        private static ObservableCollection<AdvancedSearchCtrlViewModel> FolderSearchCriteriaViewModel { get; set; } =null;
        private static ObservableCollection<AdvancedSearchCtrlViewModel> ClientSearchCriteriaViewModel { get; set; } =null;

        /// <summary>
        /// Gets or sets the search type
        /// </summary>
        public static SearchType SearchType { get; set; }

        public static IWCaptionInfos CaptionInfos
        {
            get => _captionInfos;
            // Captions in the cached lists were computed with the previous caption infos. Setting
            // a new value therefore clears and drops every list, and the next request rebuilds
            // each list with fresh labels.
            set
            {
                _captionInfos = value;
                ResetSearchCriteriaViewModels();
            }
        }

        /// <summary>
        /// Evaluated on every access, so changing SearchType switches which cached list is
        /// returned.
        /// </summary>
        public static ObservableCollection<AdvancedSearchCtrlViewModel> SearchCriteria => GetSearchCriteriaViewModel(SearchType);

        /// <summary>
        /// Each known type returns its cached list, building it on first use. None gets a new empty
        /// collection that is never cached, and any undefined enum value throws.
        /// </summary>
        public static ObservableCollection<AdvancedSearchCtrlViewModel> GetSearchCriteriaViewModel(SearchType searchType)
        {
            switch (searchType)
            {
                case SearchType.Documents: return GetDocSearchCriteriaViewModel();
                case SearchType.Emails: return GetEmailSearchCriteriaViewModel();
                case SearchType.Docs_And_Emails: return GetDocAndEmailSearchCriteriaViewModel();
                case SearchType.Workspaces: return GetWorkspaceCriteriaViewModel();
                case SearchType.Folders: return GetFolderSearchCriteriaViewModel();
                case SearchType.Clients: return GetClientSearchCriteriaViewModel();
                case SearchType.None: return new ObservableCollection<AdvancedSearchCtrlViewModel>();
                default: throw new ArgumentOutOfRangeException(nameof(searchType), searchType, null);
            }
        }

        public static bool IsSupportedAdvancedSearchCriteria(string id, SearchType searchType)
        {
            // Compares each criterion's Id text with id using ordinary string equality, which is
            // case-sensitive. The call also builds and caches that type's list if it is missing.
            return GetSearchCriteriaViewModel(searchType).Any(a => a.Id.ToString() == id);
        }

        /// <summary>
        /// This getter and the five below it follow one pattern: read the cache, build the list
        /// only when it is null, then store and return it. An empty list is cached like any other,
        /// so it is not rebuilt until a reset.
        /// </summary>
        private static ObservableCollection<AdvancedSearchCtrlViewModel> GetFolderSearchCriteriaViewModel()
        {
            var criteria = FolderSearchCriteriaViewModel;
            if (criteria == null)
            {
                criteria = CreateSearchCriteriaViewModel(SearchType.Folders);
                FolderSearchCriteriaViewModel = criteria;
            }

            return criteria;
        }

        private static ObservableCollection<AdvancedSearchCtrlViewModel> GetWorkspaceCriteriaViewModel()
        {
            var criteria = WorkspaceSearchCriteriaViewModel;
            if (criteria == null)
            {
                criteria = CreateSearchCriteriaViewModel(SearchType.Workspaces);
                WorkspaceSearchCriteriaViewModel = criteria;
            }

            return criteria;
        }

        private static ObservableCollection<AdvancedSearchCtrlViewModel> GetDocSearchCriteriaViewModel()
        {
            var criteria = DocSearchCriteriaViewModel;
            if (criteria == null)
            {
                criteria = CreateSearchCriteriaViewModel(SearchType.Documents);
                DocSearchCriteriaViewModel = criteria;
            }

            return criteria;
        }

        private static ObservableCollection<AdvancedSearchCtrlViewModel> GetEmailSearchCriteriaViewModel()
        {
            var criteria = EmailSearchCriteriaViewModel;
            if (criteria == null)
            {
                criteria = CreateSearchCriteriaViewModel(SearchType.Emails);
                EmailSearchCriteriaViewModel = criteria;
            }

            return criteria;
        }

        private static ObservableCollection<AdvancedSearchCtrlViewModel> GetDocAndEmailSearchCriteriaViewModel()
        {
            var criteria = DocAndEmailSearchCriteriaViewModel;
            if (criteria == null)
            {
                criteria = CreateSearchCriteriaViewModel(SearchType.Docs_And_Emails);
                DocAndEmailSearchCriteriaViewModel = criteria;
            }

            return criteria;
        }

        private static ObservableCollection<AdvancedSearchCtrlViewModel> GetClientSearchCriteriaViewModel()
        {
            var criteria = ClientSearchCriteriaViewModel;
            if (criteria == null)
            {
                criteria = CreateSearchCriteriaViewModel(SearchType.Clients);
                ClientSearchCriteriaViewModel = criteria;
            }

            return criteria;
        }



        private static ObservableCollection<AdvancedSearchCtrlViewModel> CreateSearchCriteriaViewModel(SearchType searchType)
        {
            // Default criteria come first, followed by available criteria, with duplicates kept.
            // If the default list is null, the null-conditional skips Concat and the result is an
            // empty list, even when available criteria exist.
            CAdvancedSearchCriteria searchCriteria = new CAdvancedSearchCriteria(FilePickerDataServiceBase.GetSearchCriteriaConfigName(searchType));
            IEnumerable<string> adv_search_criteria = searchCriteria.GetDefaultSearchCriteria()?.Concat(searchCriteria.GetAvailableSearchCriteria());

            var result = new ObservableCollection<AdvancedSearchCtrlViewModel>();
            if (adv_search_criteria == null)
            {
                return result;
            }

            // The projection is lazy; the foreach below runs it once, looking up each caption as
            // it goes.
            var criteria = adv_search_criteria.Select(field => new AdvancedSearchCtrlViewModel { Id = field, FirstValue = GetSearchCriteriaCaptionById(field) });
            foreach (AdvancedSearchCtrlViewModel advancedSearchCtrlViewModel in criteria)
            {
                // The description attribute's caption is overwritten with the title for
                // searchType. GetSearchCriteriaCaptionById uses the static SearchType, which may
                // differ from the type being built here.
                if (advancedSearchCtrlViewModel.Id.ToString() == $"{WSProfileAttributeID.imProfileDescription}")
                {
                    advancedSearchCtrlViewModel.FirstValue = GetTitle(searchType);
                }

                result.Add(advancedSearchCtrlViewModel);
            }

            return result;
        }

        /// <summary>
        /// Picks the label used for the description criterion. Documents, Workspaces and None share
        /// the title label, and any undefined value throws.
        /// </summary>
        private static string GetTitle(SearchType searchType)
        {
            switch (searchType)
            {
                case SearchType.Documents:
                case SearchType.Workspaces: return LocalizableResources.SEARCH_RESULTS_TITLE;
                case SearchType.Emails: return LocalizableResources.SEARCH_RESULTS_SUJECT;
                case SearchType.Docs_And_Emails: return LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_TITLE_SUBJECT_LABEL;
                case SearchType.Folders: return LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_FOLDER_NAME_LABEL;
                case SearchType.Clients: return LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_CLIENT_NAME_LABEL;
                case SearchType.None: return LocalizableResources.SEARCH_RESULTS_TITLE;
                default: throw new ArgumentOutOfRangeException(nameof(searchType), searchType, null);
            }
        }

        /// <summary>
        /// In this model SecondValue holds the prompt text for the input box, and SearchVerbs
        /// offers contains, exact match and does-not-contain. SearchCriteria is read at creation,
        /// so it reflects SearchType at that moment.
        /// </summary>
        public static AdvancedSearchCtrlViewModel CreateTextCtrlViewModel(object id, SearchVerb verb, string value)
        {
            var model = new AdvancedSearchCtrlViewModel
            {
                Id = id,
                Verb = verb,
                FirstValue = value,
                SecondValue = LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_SEARCH_ENTER_TXT_LABEL,
                SearchCriteria = SearchCriteria,
                SearchVerbs = new ObservableCollection<AdvancedSearchCtrlViewModel>
                {
                    new AdvancedSearchCtrlViewModel {Id =  SearchVerb.Contains, FirstValue =  LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_CONTAINS_LABEL},
                    new AdvancedSearchCtrlViewModel {Id = SearchVerb.ExactlyMatch, FirstValue =  LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_CONTAINS_EXAC_LABEL},
                    new AdvancedSearchCtrlViewModel {Id = SearchVerb.NotContains, FirstValue =  LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_D_N_CONTAINS_LABEL}
                }
            };

            return model;
        }

        /// <summary>
        /// FirstValue is an array of three options (Any, Yes, No), each with a checked flag in
        /// SecondValue. Exactly one flag is true: null selects Any, true selects Yes, and false
        /// selects No.
        /// </summary>
        public static AdvancedSearchCtrlViewModel CreateBooleanCtrlViewModel(object id, bool? value)
        {
            var model = new AdvancedSearchCtrlViewModel
            {
                SearchCriteria = SearchCriteria,
                Id = id,
                FirstValue = new[]
                {
                    new AdvancedSearchCtrlViewModel {Id = 0, FirstValue = LocalizableResources.NATIVE_FILE_PICKER_ANY_LABEL, SecondValue = value == null},
                    new AdvancedSearchCtrlViewModel {Id = 1, FirstValue = LocalizableResources.IDS_YES, SecondValue = value != null && value.Value},
                    new AdvancedSearchCtrlViewModel {Id = 2, FirstValue = LocalizableResources.IDS_NO, SecondValue = value != null && !value.Value}
                },
            };

            return model;
        }

        /// <summary>
        /// Both inputs are nested models holding the text and a prompt. A null value becomes an
        /// empty string. The second input is visible only for Between; for example, verb Is with
        /// value1 5 gives FirstValue "5" and a hidden second box.
        /// </summary>
        public static AdvancedSearchCtrlViewModel CreateNumericCtrlViewModel(object id, SearchVerb verb, long? value1, long? value2)
        {
            var model = new AdvancedSearchCtrlViewModel
            {
                SearchCriteria = SearchCriteria,
                Id = id,
                Verb = verb,
                SearchVerbs = NumericSearchVerbs,
                FirstValue = new AdvancedSearchCtrlViewModel { Id = 0, FirstValue=value1!=null? $"{value1.Value}":string.Empty, SecondValue = LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_SEARCH_ENTER_NM_LABEL, Visible = true },
                SecondValue = new AdvancedSearchCtrlViewModel { Id = 1, FirstValue = value2 != null ? $"{value2.Value}" : string.Empty, SecondValue = LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_SEARCH_ENTER_NM_LABEL, Visible = verb == SearchVerb.Between },
            };

            return model;
        }

        /// <summary>
        /// Like the numeric model, but without prompt text. A non-null date is turned into text by
        /// string interpolation, which uses the current culture's default date format.
        /// </summary>
        public static AdvancedSearchCtrlViewModel CreateDateCtrlViewModel(object id, SearchVerb verb, DateTime? value1, DateTime? value2)
        {
            var model = new AdvancedSearchCtrlViewModel
            {
                SearchCriteria = SearchCriteria,
                Id = id,
                Verb = verb,
                SearchVerbs = DateSearchVerbs,
                FirstValue = new AdvancedSearchCtrlViewModel { Id = 0, FirstValue = value1 != null ? $"{value1.Value}":string.Empty},
                SecondValue = new AdvancedSearchCtrlViewModel { Id = 1, FirstValue = value2 != null ? $"{value2.Value}":string.Empty, Visible = verb == SearchVerb.Between},
            };

            return model;
        }

        /// <summary>
        /// Returns a new collection on each get, so models built from it never share or alter one
        /// another's verb list.
        /// </summary>
        public static ObservableCollection<AdvancedSearchCtrlViewModel> NumericSearchVerbs
        {
            get
            {
                return new ObservableCollection<AdvancedSearchCtrlViewModel>
                {
                        new AdvancedSearchCtrlViewModel {Id = SearchVerb.Is, FirstValue =  LocalizableResources.NATIVE_FILE_PICKER_IS_LABEL},
                        new AdvancedSearchCtrlViewModel {Id = SearchVerb.GreaterThan, FirstValue =  LocalizableResources.NATIVE_FILE_PICKER_GREATER_LABEL},
                        new AdvancedSearchCtrlViewModel {Id = SearchVerb.LessThan, FirstValue =  LocalizableResources.NATIVE_FILE_PICKER_LESS_THAN_LABEL},
                        new AdvancedSearchCtrlViewModel {Id = SearchVerb.Between, FirstValue =  LocalizableResources.NATIVE_FILE_PICKER_BETWEEN_LABEL},
                        new AdvancedSearchCtrlViewModel {Id = SearchVerb.MultipleValues, FirstValue =  LocalizableResources.NATIVE_FILE_PICKER_MULTIPLE_VALUES_LABEL}
                };
            }
        }

        /// <summary>
        /// The model starts with Is selected and an empty list of chosen records in SecondValue.
        /// ThirdValue keeps parentIdAlias for use by the multi-select window model.
        /// </summary>
        public static AdvancedSearchCtrlViewModel CreateMultiSelectCtrlViewModel(object id, object parentIdAlias)
        {
            var model = new AdvancedSearchMultiSelectCtrlViewModel
            {
                SearchCriteria = SearchCriteria,
                Id = id,
                SecondValue = new List<IAdvancedSearchMultiSelectWndwRecordModel>(),
                ThirdValue = parentIdAlias,
                Verb = SearchVerb.Is,
                SearchVerbs = new ObservableCollection<AdvancedSearchCtrlViewModel>
                {
                            new AdvancedSearchCtrlViewModel {Id = SearchVerb.Is, FirstValue =  LocalizableResources.NATIVE_FILE_PICKER_IS_LABEL},
                            new AdvancedSearchCtrlViewModel {Id = SearchVerb.IsOneOf, FirstValue =  LocalizableResources.NATIVE_FILE_PICKER_IS_ONE_OF_LABEL}
                }
            };

            Enum.IsDefined(typeof(WSProfileAttributeID), id);

            return model;
        }

        /// <summary>
        /// Like NumericSearchVerbs, a fresh collection on each get. The first four verbs take no
        /// date, while On, After, Before and Between use the date inputs.
        /// </summary>
        public static ObservableCollection<AdvancedSearchCtrlViewModel> DateSearchVerbs
        {
            get
            {
                return new ObservableCollection<AdvancedSearchCtrlViewModel>
                {
                    new AdvancedSearchCtrlViewModel {Id = SearchVerb.Today, FirstValue=  LocalizableResources.FILTER_ITEM_TODAY},
                    new AdvancedSearchCtrlViewModel {Id = SearchVerb.Yesterday, FirstValue=  LocalizableResources.FILTER_ITEM_YESTERDAY},
                    new AdvancedSearchCtrlViewModel {Id = SearchVerb.Last7Days, FirstValue=  LocalizableResources.FILTER_ITEM_LAST_7_DAYS},
                    new AdvancedSearchCtrlViewModel {Id = SearchVerb.Last30Days, FirstValue=  LocalizableResources.FILTER_ITEM_LAST_30_DAYS},
                    new AdvancedSearchCtrlViewModel {Id = SearchVerb.On, FirstValue=  LocalizableResources.NATIVE_FILE_PICKER_EXACT_DATE_LABEL},
                    new AdvancedSearchCtrlViewModel {Id = SearchVerb.After, FirstValue=  LocalizableResources.NATIVE_FILE_PICKER_AFTER_DATE_LABEL},
                    new AdvancedSearchCtrlViewModel {Id = SearchVerb.Before, FirstValue =  LocalizableResources.NATIVE_FILE_PICKER_BEFORE_DATE_LABEL},
                    new AdvancedSearchCtrlViewModel {Id = SearchVerb.Between, FirstValue =  LocalizableResources.NATIVE_FILE_PICKER_BETWEEN_DATE_LABEL},
                };
            }
        }

        #endregion Implementation

        #region Localized caption utility methods
        /// <summary>
        /// Lookup order: exact, case-sensitive matches for "keyword", "alias" and "body". Next
        /// comes a case-insensitive parse as a profile attribute, which also accepts numeric
        /// strings. Description maps to the title for the static SearchType. Other attributes use
        /// the CaptionInfos label when it is non-empty, or otherwise a default WCaptionInfos label.
        /// Anything that does not parse is returned unchanged as its own caption.
        /// </summary>
        public static string GetSearchCriteriaCaptionById(string id)
        {
            if (string.Compare(id, "keyword", StringComparison.Ordinal) == 0)
            {
                return LocalizableResources.NATIVE_FILE_PICKER_KEYWORD_LABEL;
            }

            if (string.Compare(id, "alias", StringComparison.Ordinal) == 0)
            {
                return LocalizableResources.IDS_INSERTFIELD_ALIAS_CAPTION;
            }

            if (string.Compare(id, "body", StringComparison.Ordinal) == 0)
            {
                return LocalizableResources.BODY;
            }

            if (Enum.TryParse(id, true, out WSProfileAttributeID wsProfileAttributeId))
            {
                if (wsProfileAttributeId == WSProfileAttributeID.imProfileDescription)
                {
                    return GetTitle(SearchType);
                }

                var captionInfo = CaptionInfos?.GetLabelByID(wsProfileAttributeId);
                if (!string.IsNullOrEmpty(captionInfo))
                {
                    return captionInfo;
                }

                return new weldaVo.iwObjects.WCaptionInfos().GetLabelByID(wsProfileAttributeId);
            }

            return id;
        }
        #endregion

        /// <summary>
        /// Clears each list before dropping it, so any view still bound to an old collection shows
        /// it empty instead of stale captions.
        /// </summary>
        public static void ResetSearchCriteriaViewModels()
        {
            DocSearchCriteriaViewModel?.Clear();
            DocSearchCriteriaViewModel = null;

            EmailSearchCriteriaViewModel?.Clear();
            EmailSearchCriteriaViewModel = null;

            DocAndEmailSearchCriteriaViewModel?.Clear();
            DocAndEmailSearchCriteriaViewModel = null;

            WorkspaceSearchCriteriaViewModel?.Clear();
            WorkspaceSearchCriteriaViewModel = null;

            FolderSearchCriteriaViewModel?.Clear();
            FolderSearchCriteriaViewModel = null;

            ClientSearchCriteriaViewModel?.Clear();
            ClientSearchCriteriaViewModel = null;
        }

        /// <summary>
        /// Static and settable, so the way a criterion id becomes a control view model can be
        /// replaced. AdvancedSearchCtrlFactory picks the control type; each type starts from a
        /// fixed default verb with no values. None, or any unknown type, throws
        /// NotSupportedException.
        /// </summary>
        public static Func<string, object, AdvancedSearchCtrlViewModel> CreateControlViewModel { get; set; } = (id, parentIdAlias) =>
        {
            AdvancedSearchCtrlViewModel model = null;
            switch (AdvancedSearchCtrlFactory.GetControlTypeFromId(id))
            {
                case ControlType.Text:
                    model = CreateTextCtrlViewModel(id, SearchVerb.Contains, string.Empty);
                    break;

                case ControlType.Numeric:
                    model = CreateNumericCtrlViewModel(id, SearchVerb.Is, null, null);
                    break;

                case ControlType.Boolean:
                    model = CreateBooleanCtrlViewModel(id, null);
                    break;

                case ControlType.Date:
                    model = CreateDateCtrlViewModel(id, SearchVerb.Today, null, null);
                    break;

                case ControlType.Multiple:
                    model = CreateMultiSelectCtrlViewModel(id, parentIdAlias);
                    break;

                case ControlType.None:
                default: throw new NotSupportedException("control type is not supported");
            }

            // Builds the tooltip by joining the localized "Remove" text, a space and the criterion
            // caption, which is looked up again here.
            model.RemoveButtonTooltips = LocalizableResources.Remove + " " + GetSearchCriteriaCaptionById(id);
            return model;
        };
    }

    #endregion
}
