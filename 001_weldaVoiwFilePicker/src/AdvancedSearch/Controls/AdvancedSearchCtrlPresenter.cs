/*
 * Presents one advanced-search criterion row. It wraps an IAdvancedSearchCtrl view whose
 * DataContext is an AdvancedSearchCtrlViewModel, and converts between that view model and plain
 * value arrays by the control type that AdvancedSearchCtrlFactory derives from the Id. The private
 * constructor builds the view through the factories and subscribes to its events, re-raising them
 * with this presenter as sender, while the protected one takes a ready view and subscribes
 * nothing. Choosing another criterion swaps the inner control and view model, and for pick-lists
 * also the multi-select presenter. Id, Verb and Values all go through the current DataContext, and
 * Dispose detaches the handlers before disposing the multi-select presenter.
 */
using weldaVo.IWInterfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using weldaVo.Common.Properties;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    public class AdvancedSearchCtrlPresenter : IAdvancedSearchCtrlPresenter, IDisposable
    {
        /// <summary>
        /// Kept so that OnSearchCriteriaChanged can build a multi-select presenter for a newly
        /// chosen pick-list criterion.
        /// </summary>
        private readonly IWWeldaVoServer Server;
        /// <summary>
        /// Caches the last non-empty Id read from the view model, and GetId falls back to it when
        /// the view model's Id is null or empty.
        /// </summary>
        private string _id;

        /// <remarks>
        /// Added for Unit testing
        /// </remarks>
        protected AdvancedSearchCtrlPresenter(string id, IAdvancedSearchCtrl view, IWWeldaVoServer server)
        {
            Server = server ?? throw new ArgumentNullException(nameof(server));
            SetId(id);

            View = view ?? throw new ArgumentNullException(nameof(view));
        }

        /// <summary>
        /// Both static factories use this constructor. CreateControl may return a bare control or
        /// null, and only this constructor hooks the initial multi-select presenter's
        /// SelectedItemsChanged, because CreateControl wires only the control's own events.
        /// </summary>
        private AdvancedSearchCtrlPresenter(string id, IWWeldaVoServer server, string parentIdAlias = null)
        {
            Server = server ?? throw new ArgumentNullException(nameof(server));
            SetId(id);

            View = CreateControl(id, server, parentIdAlias);
            if (View?.MultiSelectCtrlPresenter != null)
            {
                View.MultiSelectCtrlPresenter.SelectedItemsChanged += MultiSelectCtrlPresenter_SelectedItemsChanged;
            }
        }


        public event EventHandler<string> SelectedItemsChanged;
        public event EventHandler CriteriaTextChanged;
        public event EventHandler<object> Removed;
        public event EventHandler ValueChanged;
        #region IAdvancedSearchCtrlPresenter Implementation
        /// <summary>
        /// Reading Id refreshes the _id cache. The control type used by nearly every method below
        /// is derived from this value.
        /// </summary>
        public string Id
        {
            get { return GetId(); }
            set { SetId(value); }
        }

        public SearchVerb Verb
        {
            get { return GetSearchVerb(); }
            set { SetSearchVerb(value); }
        }

        /// <summary>
        /// The shape depends on the control type: a Between numeric criterion yields two strings, a
        /// boolean set to Yes yields [true], and a boolean set to All yields an empty array.
        /// </summary>
        public object[] Values
        {
            get { return GetValues(); }
            set { SetValues(value); }
        }

        public bool SearchCriteriaVisible
        {
            get { return ((AdvancedSearchCtrlViewModel)View.DataContext).ShowSearchCriteria; }
            set { ((AdvancedSearchCtrlViewModel)View.DataContext).ShowSearchCriteria = value; }
        }
        /// <summary>
        /// For a pick-list criterion that has a multi-select presenter, only the presenter is
        /// cleared and the view model is kept. Every other case replaces the DataContext with a
        /// fresh view model for the same Id, built with an empty parent alias, which drops the
        /// values held by the old one.
        /// </summary>
        public void Reset()
        {
            if (View == null) return;

            // Clear multi select presenter
            if (AdvancedSearchCtrlFactory.GetControlTypeFromId(Id) == ControlType.Multiple)
            {
                var presenter = View.MultiSelectCtrlPresenter;

                if (presenter != null)
                {
                    presenter.ClearCtrl();
                    return;
                }
            }

            View.DataContext = AdvancedSearchViewModelFactory.CreateControlViewModel(Id, string.Empty);
        }
        #endregion
        #region Properties

        public IAdvancedSearchCtrl View { get; }
        public string CriteriaText
        {
            get { return View.CriteriaText; }
            set { View.CriteriaText = value; }
        }
        /// <summary>
        /// Called for each criterion item with this presenter and the item's Id. When it is unset,
        /// every item is accepted.
        /// </summary>
        public Func<object, object, bool> SearchCriteriaFilter { get; set; }

        /// <summary>
        /// Receives this criterion's Id, its current Verb and the candidate verb item's Id. When it
        /// is unset, every verb is accepted.
        /// </summary>
        public Func<object, object, object, bool> SearchVerbsFilter { get; set; }
        #endregion

        #region Events and Event Handlers
        public void RefreshDataView()
        {
            View.RefreshDataView();
        }

        public event EventHandler<object> SearchCriteriaChanged;
        public event EventHandler<object> SearchVerbChanged;
        #endregion

        /// <summary>
        /// A settable factory whose default builds the presenter through the private constructor,
        /// so the view, view model and handlers are created together.
        /// </summary>
        public static Func<string, IWWeldaVoServer, string, IAdvancedSearchCtrlPresenter> CreateInstance { get; set; } =
            (id, server, parentIdAlias) =>
            {
                return new AdvancedSearchCtrlPresenter(id, server, parentIdAlias);
            };

        /// <summary>
        /// A separate settable hook whose default is identical to CreateInstance.
        /// </summary>
        public static Func<string, IWWeldaVoServer, string, IAdvancedSearchCtrlPresenter> CreateChildInstance { get; set; } =
            (id, server, parentIdAlias) =>
                {
                    return new AdvancedSearchCtrlPresenter(id, server, parentIdAlias);
                };

        /// <summary>
        /// Null when there is no view or no multi-select presenter.
        /// </summary>
        public object MultiSelectedItems
        {
            get
            {
                if (View == null || View.MultiSelectCtrlPresenter == null)
                    return null;

                return View.MultiSelectCtrlPresenter.MultiSelectedItems;
            }
        }
        /// <summary>
        /// Applies a stored search term to the pick-list. With Is, it sets only the first value and
        /// only if nothing is selected yet, so an existing selection is kept, and an empty term
        /// clears the selection. With IsOneOf, the term's MultiSelectedItems replaces the selection
        /// and must be an IList or null for the cast to succeed. Other verbs change nothing.
        /// </summary>
        public void SetMultiSelectItems(ISearchTerm searchTerm)
        {
            if (AdvancedSearchCtrlFactory.GetControlTypeFromId(Id) != ControlType.Multiple) return;

            var multiSelectPresenterVm = View?.MultiSelectCtrlPresenter?.ViewModel;

            if (searchTerm == null ||
                View == null ||
                View.MultiSelectCtrlPresenter == null ||
                multiSelectPresenterVm == null)
                return;

            if (Verb == SearchVerb.Is)
            {
                if (searchTerm.Values != null && searchTerm.Values.Count > 0)
                {
                    if (multiSelectPresenterVm.SelectedValue == null)
                        multiSelectPresenterVm.SelectedValue = searchTerm.Values[0];
                }
                else
                {
                    multiSelectPresenterVm.SelectedValue = null;
                }
            }
            else if (Verb == SearchVerb.IsOneOf)
            {
                multiSelectPresenterVm.SelectedItems = (IList)searchTerm.MultiSelectedItems;
            }
        }

        #region Private Methods
        /// <summary>
        /// If the factory yields no control or no view model, the control is returned without
        /// handlers or a DataContext. Otherwise the pick-list presenter gets its view model first,
        /// then the handlers are attached, and only then is the DataContext assigned.
        /// </summary>
        private IAdvancedSearchCtrl CreateControl(string id, IWWeldaVoServer server, string parentIdAlias = null)
        {
            var control = AdvancedSearchCtrlFactory.CreateControl(id, server);
            var viewModel = AdvancedSearchViewModelFactory.CreateControlViewModel(id, parentIdAlias);

            if (control == null || viewModel == null) return control;

            SetMultiSelectPresenterViewModel(id, control, viewModel);

            // Register handlers first
            control.SearchVerbChanged += OnSearchVerbChanged;
            control.SearchCriteriaChanged += OnSearchCriteriaChanged;
            control.SearchCriteriaFilter += OnSearchCriteriaFilter;
            control.SearchVerbsFilter += OnSearchVerbsFilter;
            control.Validation += OnValidation;
            control.CriteriaTextChanged += OnCriteriaTextChanged;
            control.Removed += OnRemoved;
            control.ValueChanged += OnValueChanged;

            control.DataContext = viewModel;

            return control;
        }

        /// <summary>
        /// Re-raised with this presenter as sender, so the original sender is not passed on.
        /// </summary>
        private void OnValueChanged(object sender, EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        protected void OnCriteriaTextChanged(object sender, EventArgs e)
        {
            CriteriaTextChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Only numeric criteria are checked, and other types leave e.Valid untouched. For a single
        /// value, Space is refused and the text must be digits only, so an empty text counts as
        /// valid.
        /// </summary>
        private void OnValidation(object sender, AdvancedSearchValidationEventArgs e)
        {
            if (AdvancedSearchCtrlFactory.GetControlTypeFromId(Id) != ControlType.Numeric) return;

            if (Verb != SearchVerb.MultipleValues)
            {
                e.Valid = e.PreviewKey != Key.Space && IsValidNumeric(e.Value.ToString());
            }
            else
            {
                // With no preview key, the whole text is matched against the list pattern: "12,
                // 34", "12 34" and "12," pass, while ",12" and "12,,34" fail.
                if (e.PreviewKey == Key.None)
                {
                    e.Valid = IsValidMultipleValuesNumeric(e.Value.ToString());
                }
                else
                {
                    // While typing in list mode, a space is refused only while the text is still
                    // empty, so a list cannot begin with a space.
                    e.Valid = e.Value.ToString().Length > 0 || e.PreviewKey != Key.Space;
                }
            }
        }

        /// <summary>
        /// A null item leaves e.Accepted as the caller set it. Otherwise the item must be an
        /// AdvancedSearchCtrlViewModel.
        /// </summary>
        protected void OnSearchCriteriaFilter(object sender, FilterEventArgs e)
        {
            if (e?.Item == null) return;

            var viewModel = (AdvancedSearchCtrlViewModel)e.Item;
            e.Accepted = SearchCriteriaFilter?.Invoke(this, viewModel.Id) ?? true;
        }
        /// <summary>
        /// The item is cast without a null check, so it must always be an
        /// AdvancedSearchCtrlViewModel.
        /// </summary>
        private void OnSearchVerbsFilter(object sender, FilterEventArgs e)
        {
            var viewModel = (AdvancedSearchCtrlViewModel)e.Item;
            e.Accepted = SearchVerbsFilter?.Invoke(Id, Verb, viewModel.Id) ?? true;
        }

        /// <summary>
        /// Ignored when the sender is not a search control, no criterion is given, or the chosen Id
        /// equals the current one, so reselecting the same criterion keeps the current values.
        /// </summary>
        private void OnSearchCriteriaChanged(object sender, object e)
        {
            if (!(sender is IAdvancedSearchCtrl searchCtrl) || e == null || e.ToString() == View.Id.ToString())
                return;

            // The old pick-list presenter is detached before anything else, so if no inner control
            // is found below, the view is left without one.
            searchCtrl.MultiSelectCtrlPresenter = null;

            var control = AdvancedSearchCtrlFactory.CreateInnerCtrl(e.ToString());
            if (control == null) return;

            // The view model is created before the multi-select presenter, but it is handed to the
            // presenter only after that presenter exists and its event is hooked.
            var viewModel = AdvancedSearchViewModelFactory.CreateControlViewModel(e.ToString(), string.Empty);
            if (AdvancedSearchCtrlFactory.GetControlTypeFromId(e.ToString()) == ControlType.Multiple)
            {
                if (control is IAdvancedSearchMultiSelectCtrlView multiCtrl)
                {
                    searchCtrl.MultiSelectCtrlPresenter = AdvancedSearchMultiSelectCtrlPresenter
                        .CreateInstance(multiCtrl, Server);

                    searchCtrl.MultiSelectCtrlPresenter.SelectedItemsChanged += MultiSelectCtrlPresenter_SelectedItemsChanged;

                    // we expect ViewModel after ControlPresenter is created due to the factories are similarly implemented
                    // and that ViewModel is initialized after the CtrlPresenter is initialized
                    searchCtrl.MultiSelectCtrlPresenter.ViewModel = (IAdvancedSearchMultiSelectCtrlViewModel)viewModel;
                }
            }

            // The new view model becomes the DataContext before the inner control is added.
            // SearchCriteriaChanged is raised before View.Id is updated, so listeners still see
            // the previous criterion in View.Id.
            searchCtrl.DataContext = viewModel;

            searchCtrl.Add(control);
            FileSearchCriteriaChangedEvent(this, e);
            View.Id = e.ToString();
        }

        private void OnRemoved(object sender, object e)
        {
            Removed?.Invoke(this, e);
        }
        /// <summary>
        /// The sender argument is ignored, and SearchCriteriaChanged always carries this presenter
        /// as sender.
        /// </summary>
        protected virtual void FileSearchCriteriaChangedEvent(object sender, object e)
        {
            SearchCriteriaChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Verb changes from a pick-list view are passed on with that view as sender, and they skip
        /// all the visibility handling below.
        /// </summary>
        private void OnSearchVerbChanged(object sender, object e)
        {
            if (sender is IAdvancedSearchMultiSelectCtrlView)
            {
                SearchVerbChanged?.Invoke(sender, e);
                return;
            }

            if (!(sender is IAdvancedSearchCtrl searchCtrl) || !(e is SearchVerb verb))
                return;

            var viewModel = (AdvancedSearchCtrlViewModel)searchCtrl.DataContext;

            if (viewModel.FirstValue is AdvancedSearchCtrlViewModel firstValue)
            {
                // The first input is hidden for Today, Yesterday, Last7Days and Last30Days.
                firstValue.Visible = verb != SearchVerb.Today && verb != SearchVerb.Yesterday
                                        && verb != SearchVerb.Last7Days && verb != SearchVerb.Last30Days;

                if (AdvancedSearchCtrlFactory.GetControlTypeFromId(viewModel.Id) == ControlType.Numeric)
                {
                    // For numeric criteria, the first input's SecondValue holds the label text. It
                    // is chosen from the view model's Verb rather than the event argument, and
                    // MultipleValues selects the list label.
                    firstValue.SecondValue = viewModel.Verb == SearchVerb.MultipleValues
                            ? LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_SEARCH_ENTER_NM_M_LABEL
                            : LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_SEARCH_ENTER_NM_LABEL;
                }
            }

            if (viewModel.SecondValue is AdvancedSearchCtrlViewModel secondValue)
            {
                // The second input is shown only for Between.
                secondValue.Visible = verb == SearchVerb.Between;
            }

            // For Boolean Search control, we do not raise SearchVerbChanged.
            if (AdvancedSearchCtrlFactory.GetControlTypeFromId(viewModel.Id) != ControlType.Boolean)
            {
                SearchVerbChanged?.Invoke(this, e);
            }
        }
        #endregion
        #region IAdvancedSearchCtrlView Implementation
        /// <summary>
        /// Returns string.Empty when there is no view. Otherwise it returns the view model's Id
        /// when that is non-empty, or else the last cached Id.
        /// </summary>
        private string GetId()
        {
            if (View == null) return string.Empty;

            var id = ((AdvancedSearchCtrlViewModel)View.DataContext).Id?.ToString();
            if (!string.IsNullOrEmpty(id))
                _id = id;

            return _id;
        }

        /// <summary>
        /// When there is no view, nothing is stored, not even in _id.
        /// </summary>
        private void SetId(string id)
        {
            if (View == null) return;

            _id = id;
            ((AdvancedSearchCtrlViewModel)View.DataContext).Id = id;
        }

        /// <summary>
        /// Returns SearchVerb.None when there is no view.
        /// </summary>
        private SearchVerb GetSearchVerb()
        {
            if (View == null) return SearchVerb.None;

            return ((AdvancedSearchCtrlViewModel)View.DataContext).Verb;
        }

        private void SetSearchVerb(SearchVerb verb)
        {
            if (View == null) return;

            ((AdvancedSearchCtrlViewModel)View.DataContext).Verb = verb;
        }

        /// <summary>
        /// Dispatches on the control type of the current Id. None changes nothing, and any other
        /// unknown type throws NotSupportedException.
        /// </summary>
        private void SetValues(object[] values)
        {
            var controlType = AdvancedSearchCtrlFactory.GetControlTypeFromId(Id);

            switch (controlType)
            {
                case ControlType.Text:
                    SetTextValues(values);
                    break;
                case ControlType.Numeric:
                    SetNumericValues(values);
                    break;
                case ControlType.Boolean:
                    SetBooleanValues(values);
                    break;
                case ControlType.Date:
                    SetDateValues(values);
                    break;
                case ControlType.Multiple:
                    SetMultiSelectValues(values);
                    break;
                case ControlType.None:
                    break;
                default:
                    throw new NotSupportedException($"{controlType} not supported!");
            }
        }

        /// <summary>
        /// Returns an empty array when there is no view or the type is None. Unknown types throw,
        /// as in SetValues.
        /// </summary>
        private object[] GetValues()
        {
            if (View == null) return Array.Empty<object>();

            var viewModel = (AdvancedSearchCtrlViewModel)View.DataContext;
            var controlType = AdvancedSearchCtrlFactory.GetControlTypeFromId(Id);

            switch (controlType)
            {
                case ControlType.Text:
                    return GetTextValues(viewModel);
                case ControlType.Numeric:
                    return GetNumericValues(viewModel);
                case ControlType.Boolean:
                    return GetBooleanValues(viewModel);
                case ControlType.Date:
                    return GetDateValues(viewModel);
                case ControlType.Multiple:
                    return GetMultiSelectValues(viewModel);
                case ControlType.None:
                    break;
                default:
                    throw new NotSupportedException($"{controlType} not supported!");
            }

            return Array.Empty<object>();
        }

        /// <summary>
        /// FirstValue holds the option view models in the order All, Yes, No, each with its checked
        /// flag in SecondValue, which is the order SetBooleanValues writes. A checked All yields an
        /// empty array, a checked Yes yields [true], and anything else, including No or nothing
        /// checked, yields [false]. Only indexes 0 and 1 are read.
        /// </summary>
        private static object[] GetBooleanValues(AdvancedSearchCtrlViewModel viewModel)
        {
            var values = new List<object>();
            var boolValues = (AdvancedSearchCtrlViewModel[])viewModel.FirstValue;

            if (boolValues.Length > 0 && (bool)boolValues[0].SecondValue)
            {
                // When Contains any is selected
                return values.ToArray();
            }

            if (boolValues.Length > 1 && (bool)boolValues[1].SecondValue)
            {
                values.Add(true);
            }
            else
            {
                values.Add(false);
            }

            return values.ToArray();
        }

        /// <summary>
        /// Relative verbs return no values. Otherwise a date is included only if it is a DateTime,
        /// and the second date only for Between. For example, Between with an empty first date and
        /// a set second date returns just the second date as a single element.
        /// </summary>
        private object[] GetDateValues(AdvancedSearchCtrlViewModel viewModel)
        {
            var values = new List<object>();

            var firstDate = (AdvancedSearchCtrlViewModel)viewModel.FirstValue;
            var secondDate = (AdvancedSearchCtrlViewModel)viewModel.SecondValue;

            switch (viewModel.Verb)
            {
                case SearchVerb.Today:
                case SearchVerb.Yesterday:
                case SearchVerb.Last7Days:
                case SearchVerb.Last30Days:
                    return values.ToArray();
            }

            if (firstDate.FirstValue is DateTime)
                values.Add(firstDate.FirstValue);

            if (Verb != SearchVerb.Between) return values.ToArray();

            if (secondDate.FirstValue is DateTime)
                values.Add(secondDate.FirstValue);

            return values.ToArray();
        }

        /// <summary>
        /// The values come back as strings, not parsed numbers.
        /// </summary>
        private object[] GetNumericValues(AdvancedSearchCtrlViewModel viewModel)
        {
            var values = new List<object>();

            var firstNumeric = (AdvancedSearchCtrlViewModel)viewModel.FirstValue;
            var secondNumeric = (AdvancedSearchCtrlViewModel)viewModel.SecondValue;

            if (Verb == SearchVerb.MultipleValues)
            {
                // For example, "1, 2 3" splits on commas and spaces into ["1","2","3"], and empty
                // entries from repeated separators are dropped.
                var numbers = firstNumeric.FirstValue?.ToString()
                                .Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (numbers == null || numbers.Length == 0) return values.ToArray();

                values.AddRange(numbers.Cast<object>());

                return values.ToArray();
            }

            var value = firstNumeric.FirstValue?.ToString();
            if (!string.IsNullOrEmpty(value)) values.Add(value);

            // As with dates, the second value is read only for Between, and empty inputs are
            // skipped.
            if (Verb != SearchVerb.Between) return values.ToArray();

            value = secondNumeric.FirstValue?.ToString();
            if (!string.IsNullOrEmpty(value)) values.Add(value);

            return values.ToArray();
        }

        /// <summary>
        /// Null or empty text yields no values. Otherwise the raw FirstValue is returned unchanged.
        /// </summary>
        private static object[] GetTextValues(AdvancedSearchCtrlViewModel viewModel)
        {
            var textValue = viewModel.FirstValue;
            if (textValue == null || string.IsNullOrEmpty(textValue.ToString())) return Array.Empty<object>();

            return new[] { viewModel.FirstValue };
        }

        /// <summary>
        /// Null or empty input clears the text to string.Empty. Only the first element is used.
        /// </summary>
        private void SetTextValues(object[] values)
        {
            if (View == null) return;

            var viewModel = (AdvancedSearchCtrlViewModel)View.DataContext;
            viewModel.FirstValue = values == null || values.Length == 0
                                    ? string.Empty
                                    : values[0];
        }

        /// <summary>
        /// A null array leaves the view model untouched, while an empty array clears both inputs.
        /// Visibility is reset: the first input is always shown, and the second only for Between.
        /// </summary>
        private void SetNumericValues(object[] values)
        {
            if (View == null || values == null) return;

            var viewModel = (AdvancedSearchCtrlViewModel)View.DataContext;
            var firstValue = (AdvancedSearchCtrlViewModel)viewModel.FirstValue;
            var secondValue = (AdvancedSearchCtrlViewModel)viewModel.SecondValue;
            firstValue.Visible = true;
            secondValue.Visible = viewModel.Verb == SearchVerb.Between;

            if (values.Length == 0)
            {
                firstValue.FirstValue = string.Empty;
                secondValue.FirstValue = string.Empty;
            }
            else if (viewModel.Verb == SearchVerb.MultipleValues)
            {
                // The list is joined with commas, so ["1","2"] becomes "1,2", which
                // GetNumericValues splits back into the same items.
                firstValue.FirstValue = string.Join(",", values);
                secondValue.FirstValue = string.Empty;
            }
            else
            {
                firstValue.FirstValue = values[0];
                // With a single value, the second input keeps its previous text.
                if (values.Length > 1)
                    secondValue.FirstValue = values[1];
            }
        }

        /// <summary>
        /// As with numbers, null input changes nothing and an empty array clears both dates to
        /// null. The second date is made visible for Between but is never hidden here, and with one
        /// value it keeps its previous date.
        /// </summary>
        private void SetDateValues(object[] values)
        {
            if (View == null || values == null) return;

            var viewModel = (AdvancedSearchCtrlViewModel)View.DataContext;

            var firstValue = (AdvancedSearchCtrlViewModel)viewModel.FirstValue;
            var secondValue = (AdvancedSearchCtrlViewModel)viewModel.SecondValue;
            firstValue.Visible = viewModel.Verb != SearchVerb.Today && viewModel.Verb != SearchVerb.Yesterday
            && viewModel.Verb != SearchVerb.Last7Days && viewModel.Verb != SearchVerb.Last30Days;
            if (viewModel.Verb == SearchVerb.Between)
                secondValue.Visible = true;

            if (values.Length == 0)
            {
                firstValue.FirstValue = null;
                secondValue.FirstValue = null;
            }
            else
            {
                firstValue.FirstValue = values[0];
                if (values.Length > 1)
                    secondValue.FirstValue = values[1];
            }
        }

        /// <summary>
        /// Reset first replaces the view model, so all three flags start fresh and only one is set:
        /// All when there are no values, otherwise Yes or No from values[0], which must be a bool.
        /// </summary>
        private void SetBooleanValues(object[] values)
        {
            Reset();
            var viewModel = (AdvancedSearchCtrlViewModel)View.DataContext;
            var boolValues = (AdvancedSearchCtrlViewModel[])viewModel.FirstValue;

            if (values == null || values.Length == 0)
            {
                // Set All
                boolValues[0].SecondValue = true;
            }
            else
            {
                boolValues[0].SecondValue = false;

                if ((bool)values[0])
                {
                    // Set Yes
                    boolValues[1].SecondValue = true;
                }
                else
                {
                    // Set No
                    boolValues[2].SecondValue = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Handles both the initial pick-list presenter and those created when the criterion
        /// changes. Listeners first receive this criterion's Id, then a general ValueChanged.
        /// </summary>
        private void MultiSelectCtrlPresenter_SelectedItemsChanged(object sender, EventArgs e)
        {
            SelectedItemsChanged?.Invoke(this, Id);
            ValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Assigns the view model only when the control has a multi-select presenter, the view
        /// model implements the multi-select interface, and the Id maps to the Multiple type.
        /// </summary>
        private static void SetMultiSelectPresenterViewModel(string id, IAdvancedSearchCtrl advancedSearchCtrl,
                                                                object viewModel)
        {
            if (advancedSearchCtrl?.MultiSelectCtrlPresenter == null ||
                !(viewModel is IAdvancedSearchMultiSelectCtrlViewModel))
                return;

            if (AdvancedSearchCtrlFactory.GetControlTypeFromId(id) == ControlType.Multiple)
            {
                advancedSearchCtrl.MultiSelectCtrlPresenter.ViewModel = (IAdvancedSearchMultiSelectCtrlViewModel)viewModel;
            }
        }

        /// <summary>
        /// Matches digits only and accepts an empty string. A regex timeout or any other exception
        /// makes the text invalid rather than being thrown.
        /// </summary>
        private static bool IsValidNumeric(string text)
        {
            try
            {
                return Regex.IsMatch(text, "^[0-9]*$", RegexOptions.None, TimeSpan.FromSeconds(5));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts digit groups separated by optional blanks and at most one comma each, with an
        /// optional trailing comma. Any exception, including a timeout, counts as invalid.
        /// </summary>
        private static bool IsValidMultipleValuesNumeric(string text)
        {
            try
            {
                return Regex.IsMatch(text, @"^\d+([ \t]*,?[ \t]*\d+)*[ \t]*,?[ \t]*$", RegexOptions.None, TimeSpan.FromSeconds(5));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Pick-list values come back as item Ids when the view model implements the multi-select
        /// interface. Otherwise an array that SetMultiSelectValues stored in FirstValue is returned
        /// as is. Verbs other than Is and IsOneOf yield nothing.
        /// </summary>
        private object[] GetMultiSelectValues(AdvancedSearchCtrlViewModel viewModel)
        {
            if (viewModel == null)
                return Array.Empty<object>();

            switch (viewModel.Verb)
            {
                case SearchVerb.Is:
                    if (viewModel is IAdvancedSearchMultiSelectCtrlViewModel vm)
                    {
                        if (vm.SelectedValue is IAdvancedSearchMultiSelectWndwRecordModel md)
                            return new List<string> { md.Id }.ToArray();
                    }

                    // With Is, the stored array is returned only while a value is selected, which
                    // also requires the view model to implement the multi-select interface.
                    if (viewModel.FirstValue is object[] selectedValues)
                    {
                        if ((viewModel as IAdvancedSearchMultiSelectCtrlViewModel)?.SelectedValue != null)
                            return selectedValues;
                    }

                    return Array.Empty<object>();

                case SearchVerb.IsOneOf:
                    if (viewModel is IAdvancedSearchMultiSelectCtrlViewModel selectedVm)
                        return GetSelectedItems(selectedVm.SelectedItems);

                    if (viewModel.FirstValue is object[] firstValueoItems)
                        return firstValueoItems;

                    return Array.Empty<object>();

                default:
                    return Array.Empty<object>();
            }
        }
        
        /// <summary>
        /// Input that is not a list yields an empty array. The foreach casts each element, so every
        /// item must be an IAdvancedSearchMultiSelectWndwRecordModel.
        /// </summary>
        private object[] GetSelectedItems(object selectedItems)
        {
            if (!(selectedItems is IList items))
                return new List<string>().ToArray();

            var values = new List<string>();
            foreach (IAdvancedSearchMultiSelectWndwRecordModel searchModelItem in items)
                values.Add(searchModelItem.Id);

            return values.ToArray();
        }

        /// <summary>
        /// Stores the raw array without a View check, and GetMultiSelectValues hands it back when
        /// the view model does not implement the multi-select interface.
        /// </summary>
        private void SetMultiSelectValues(object[] values)
        {
            var viewModel = (AdvancedSearchCtrlViewModel)View.DataContext;
            viewModel.FirstValue = values;
        }

        #region IDisposable Implementation

        /// <summary>
        /// The handlers are removed before the pick-list presenter is disposed, so its final events
        /// no longer reach this presenter. With no view there is nothing to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || View == null) return;

            // Unregister events
            UnregisterEventHandlers();

            View.MultiSelectCtrlPresenter?.Dispose();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Mirrors the subscriptions made in CreateControl and the private constructor. The
        /// pick-list presenter is read from the view at this moment, so one created later in
        /// OnSearchCriteriaChanged is covered too.
        /// </summary>
        protected virtual void UnregisterEventHandlers()
        {
            View.SearchVerbChanged -= OnSearchVerbChanged;
            View.SearchCriteriaChanged -= OnSearchCriteriaChanged;
            View.SearchCriteriaFilter -= OnSearchCriteriaFilter;
            View.SearchVerbsFilter -= OnSearchVerbsFilter;
            View.Validation -= OnValidation;
            View.CriteriaTextChanged -= OnCriteriaTextChanged;
            View.Removed -= OnRemoved;
            View.ValueChanged -= OnValueChanged;

            if (View.MultiSelectCtrlPresenter == null) return;

            View.MultiSelectCtrlPresenter.SelectedItemsChanged -= MultiSelectCtrlPresenter_SelectedItemsChanged;
        }
        #endregion
    }
}
