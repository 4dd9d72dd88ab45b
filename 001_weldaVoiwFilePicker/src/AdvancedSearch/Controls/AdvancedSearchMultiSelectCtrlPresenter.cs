/*
 * Drives a lookup control for one advanced-search attribute and keeps its view model in step with
 * a BackgroundWorker that fetches candidate records from the server's REST agency. The constructor
 * subscribes to the view's events, and the ViewModel setter must be assigned before those events
 * fire, because most handlers cast ViewModel to AdvancedSearchCtrlViewModel without checking. The
 * search verb picks the visible panel and where the selection lives: Is uses the single
 * SelectedValue, and IsOneOf uses the SelectedItems list. Every load goes through SetListBoxData,
 * which allows one worker run at a time. A request made while the worker is busy is parked in
 * _searchPending and _pendingSearchControl, then replayed by StartPendingSearch once the run
 * completes. On the worker thread, GetListBoxData, GetData, GetResQuery and ExecuteApiCall build
 * and run the query and merge current selections into the sorted result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using lordeTo.ComboBox;
using weldaVo.iwFilePicker.Spinner;
using WeldaVoRes = weldaVo.Common.Properties.LocalizableResources;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    /// <summary>
    /// Implements IDisposable so the owner can release the worker and detach the view's data
    /// context once the control is no longer used.
    /// </summary>
    public class AdvancedSearchMultiSelectCtrlPresenter : IAdvancedSearchMultiSelectCtrlPresenter, IDisposable
    {
        #region Fields

        public const string DEFAULTIMANGECBOWATERMARKTEXT = @"Search or select...";
        /// <summary>
        /// This is a readonly instance field rather than a const, because its text is read from the
        /// localizable resources at run time.
        /// </summary>
        public readonly string DEFAULTIMANGETEXTBXWATERMARKTEXT = WeldaVoRes.NATIVE_FILE_PICKER_ADVANCED_SEARCH_ENTER_TXT_LABEL;
        public const string DEFAULTSELECTEDBUTTONTEXT = @"Select values...";
        public const string CANNOTSELECTNOSELECTECTEXT = @"Cannot select: no {0} selected";
        public const string CANNOTSELECTVALUESSELECTEDTEXT = @"Cannot edit: clear {0} value{1} selected";
        public const string CANNOTEDITMULTIPLEVALUESSELECTEDTEXT = @"Cannot edit: multiple {0} values selected";
        public const string FILTEREDBYTEXT = @"(filtered by {0})";

        /// <summary>
        /// Holds the same object as _viewModel whenever the setter's type test succeeds. If a view
        /// model of another type is assigned later, this field keeps its previous value.
        /// GetListBoxData reads Id and ThirdValue from it.
        /// </summary>
        private AdvancedSearchCtrlViewModel _advancedSearchCtrlViewModel;
        private readonly IAdvancedSearchMultiSelectCtrlView _view;
        private IAdvancedSearchMultiSelectCtrlViewModel _viewModel;
        private readonly IWWeldaVoServer _server;
        /// <summary>
        /// One worker serves the whole lifetime of the presenter. Cancellation support is switched
        /// on in the constructor, so CancelAsync only sets CancellationPending, and DoWork checks
        /// that flag before and after the query.
        /// </summary>
        private readonly BackgroundWorker _backgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Created from the selection window's spinner view each time that window's button is
        /// clicked. While it is null, SetSpinner does nothing.
        /// </summary>
        private IFilePickerSpinnerPresenter _spinnerPresenter;

        /// <summary>
        /// Set to true only while OnMultiSelectWindowClosed calls CancelAsync. During that span
        /// SetIsSelectedIndex clears the selection index for every verb except Is.
        /// </summary>
        private bool _multiSelectWindowClosed;
        /// <summary>
        /// Set to true after the combo box selection changes to a real value.
        /// OnIsweldaVoComboBoxTextChanged uses it to skip the text change that the selection itself
        /// produces, so that change does not start a new search.
        /// </summary>
        private bool _itemSelected;
        /// <summary>
        /// The record to reselect in the combo box after the next load finishes. A successful
        /// completion resets it to null, so later loads do not reselect it.
        /// </summary>
        private IAdvancedSearchMultiSelectWndwRecordModel _tempSelectedValue;
        /// <summary>
        /// True while the completion handler writes results into the view model. The text and
        /// selection handlers check it, so changes caused by those writes neither start another
        /// search nor raise SelectedItemsChanged.
        /// </summary>
        private bool postBackgroundWorkInProgress;
        /// <summary>
        /// Together with _pendingSearchControl, records that a load was asked for while the worker
        /// was busy. StartPendingSearch consumes both fields.
        /// </summary>
        private bool _searchPending;
        private object _pendingSearchControl;

        #endregion

        #region Properties

        /// <summary>
        /// The setter seeds watermark texts, the button text and DataTypeText, but only for an
        /// AdvancedSearchCtrlViewModel. DataTypeText starts as Id.ToString() and is replaced by the
        /// server caption when Id is a defined WSProfileAttributeID and captions are available. If
        /// Id is not defined, the raw id string is shown.
        /// </summary>
        public IAdvancedSearchMultiSelectCtrlViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                if (_viewModel is AdvancedSearchCtrlViewModel advancedSearchCtrlViewModel)
                {
                    _viewModel.IsWeldavoComboBoxWaterMarkText = DEFAULTIMANGECBOWATERMARKTEXT;
                    _viewModel.ConWeldavoTextBoxWaterMarkText = DEFAULTIMANGETEXTBXWATERMARKTEXT;
                    _viewModel.SelectValuesButtonText = DEFAULTSELECTEDBUTTONTEXT;
                    _viewModel.DataTypeText = advancedSearchCtrlViewModel.Id.ToString();
                    if (IsValidWsProfileAttributeValue(advancedSearchCtrlViewModel.Id) && _server != null && _server.Captions != null)
                        _viewModel.DataTypeText = _server.Captions.GetLabelByID(ConvertToWsProfileAttributeId(advancedSearchCtrlViewModel.Id), advancedSearchCtrlViewModel.Id.ToString());
                    _advancedSearchCtrlViewModel = advancedSearchCtrlViewModel;
                }

                // The data context is assigned last, so the view binds to properties that are
                // already initialised.
                if (_view != null)
                    _view.ViewDataContext = value;
            }
        }

        /// <summary>
        /// Returns the single SelectedValue for the Is verb and the SelectedItems list for IsOneOf.
        /// Any other verb, a null view model, or a view model of another type gives null.
        /// </summary>
        public object MultiSelectedItems
        {
            get
            {
                if (_viewModel == null)
                    return null;
                if (!(_viewModel is AdvancedSearchCtrlViewModel ctrlViewModel))
                    return null;
                if (ctrlViewModel.Verb == SearchVerb.Is)
                    return _viewModel.SelectedValue;
                return ctrlViewModel.Verb == SearchVerb.IsOneOf ? _viewModel.SelectedItems : null;
            }
        }

        /// <summary>
        /// A replaceable factory. Code that assigns a different delegate changes what every later
        /// CreateInstance call builds.
        /// </summary>
        public static Func<IAdvancedSearchMultiSelectCtrlView, IWWeldaVoServer, IAdvancedSearchMultiSelectCtrlPresenter> CreateInstance { get; set; } = (view, server) => new AdvancedSearchMultiSelectCtrlPresenter(view, server);

        #endregion

        #region Constructors

        public AdvancedSearchMultiSelectCtrlPresenter(IAdvancedSearchMultiSelectCtrlView view, IWWeldaVoServer server)
        {
            _backgroundWorker.WorkerSupportsCancellation = true;
            _backgroundWorker.DoWork += BackgroundWorkerDoWork;
            _backgroundWorker.RunWorkerCompleted += BackgroundWorkerRunWorkerCompleted;

            // Throws ArgumentNullException for a null view or server. The worker handlers are
            // attached before these checks, but the view events are attached only after both pass.
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _server = server ?? throw new ArgumentNullException(nameof(server));
            _view.ViewContainsCheckedChanged += OnContainsCheckedChanged;
            _view.ViewSearchTextChanged += OnSearchTextChanged;
            _view.ViewSelectValuesButtonClicked += OnViewSelectValuesButtonClicked;
            _view.MultiSelectWindowLoaded += OnMultiSelectWindowLoaded;
            _view.SelectValuesButtonClicked += OnSelectValuesButtonClicked;
            _view.MultiSelectWindowClosed += OnMultiSelectWindowClosed;
            _view.IsweldaVoComboBoxTextChanged += OnIsweldaVoComboBoxTextChanged;
            _view.IsweldaVoComboBoxSelectionChanged += OnIsweldaVoComboBoxSelectionChanged;
            _view.IsweldaVoComboBoxGotFocus += OnIsweldaVoComboBoxGotFocus;
            _view.MultiSelectLoaded += OnLoaded;

            // Verb changes arrive only from views that also implement IAdvancedSearchVerbCtrl.
            // Other views never trigger OnSearchVerbChanged.
            if (_view is IAdvancedSearchVerbCtrl verbCtrl)
                verbCtrl.SearchVerbChanged += OnSearchVerbChanged;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Ignored while a load is running. The event argument carries the record to keep selected;
        /// any other object clears it. The search text is cleared and the combo box is passed on,
        /// so a full, unfiltered list loads behind the loading message.
        /// </summary>
        private void OnIsweldaVoComboBoxGotFocus(object sender, object e)
        {
            if (_backgroundWorker.IsBusy)
            {
                return;
            }
            _tempSelectedValue = e is IAdvancedSearchMultiSelectWndwRecordModel ? (IAdvancedSearchMultiSelectWndwRecordModel)e : null;

            _viewModel.SearchText = string.Empty;
            SetListBoxData(sender);
        }

        #endregion

        #region Events
        public event EventHandler SelectedItemsChanged;
        /// <summary>
        /// Loads without a control, so no loading message is set on a combo box.
        /// </summary>
        private void OnMultiSelectWindowLoaded(object sender, EventArgs e)
        {
            SetListBoxData();
        }

        /// <summary>
        /// Refreshes the button text in every case. SelectedItemsChanged is raised only when the
        /// flag is false and a view model exists.
        /// </summary>
        private void OnViewSelectValuesButtonClicked(object sender, bool e)
        {
            SetUpSelectedItem();
            if (e == false && ViewModel != null)
                SelectedItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnSearchTextChanged(object sender, string e)
        {
            SetListBoxData();
        }

        private void OnContainsCheckedChanged(object sender, bool e)
        {
            SetListBoxData();
        }

        /// <summary>
        /// Any earlier spinner presenter is discarded, so only the most recently opened window's
        /// spinner is driven. A window without a spinner view leaves the presenter null.
        /// </summary>
        private void OnSelectValuesButtonClicked(object sender, IAdvancedSearchMultiSelectWndwView e)
        {
            _spinnerPresenter = null;
            if (e?.SpinnerView != null)
                _spinnerPresenter = FilePickerSpinnerPresenter.CreateInstance(e.SpinnerView);
        }

        /// <summary>
        /// BackgroundWorker raises this handler on the thread that started the run. Errors and
        /// cancellations discard the result but still replay a parked request. Any exception thrown
        /// while applying a result is swallowed, and the pending search still starts afterwards.
        /// </summary>
        private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Raised before any view model write, so the change events triggered by those
                // writes see it and stay passive.
                postBackgroundWorkInProgress = true;
                SetSpinner(false);
                if (e.Error != null)
                {
                    postBackgroundWorkInProgress = false;
                    StartPendingSearch();
                    return;
                }

                if (e.Cancelled)
                {
                    postBackgroundWorkInProgress = false;
                    StartPendingSearch();
                    return;
                }
                // Results are applied only when the view model is an
                // AdvancedSearchMultiSelectCtrlViewModel. Otherwise the run ends without touching
                // the view.
                if (_viewModel is AdvancedSearchMultiSelectCtrlViewModel ctrlViewModel && !e.Cancelled)
                {
                    if (e.Result is BackGroundWorkResult ctrlList)
                    {
                        // Replaces the loading message set by SetListBoxData with the no-records
                        // text, which the combo box shows if the new list is empty.
                        if (ctrlList.ControlResult is weldaVoComboBox weldaVoComboBox)
                            weldaVoComboBox.weldaVoNoRecordsMessage = WeldaVoRes.COMMON_NO_RECORDS_FOUND_LABEL;
                        ctrlViewModel.SecondValue = ctrlList.WorkResult;
                        // Must follow the SecondValue assignment, because it searches the new
                        // list. _tempSelectedValue is cleared afterwards, so a later load starts
                        // with no reselection target.
                        SetIsSelectedIndex();
                        _tempSelectedValue = null;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
            postBackgroundWorkInProgress = false;
            StartPendingSearch();
        }

        /// <summary>
        /// Clears the flag and the stored control before calling SetListBoxData. If the worker is
        /// still busy, that call can then park a fresh request without inheriting stale state.
        /// Passing the stored control brings the loading message back.
        /// </summary>
        private void StartPendingSearch()
        {
            if (!_searchPending)
                return;
            _searchPending = false;
            var control = _pendingSearchControl;
            _pendingSearchControl = null;
            SetListBoxData(control);
        }

        /// <summary>
        /// Finds the index of _tempSelectedValue in the freshly loaded SecondValue by Id. For
        /// example, a target with Id "B" in the list A, B, C gives index 1 and clears the search
        /// text. No target, a closing window with a verb other than Is, or a non-enumerable
        /// SecondValue gives -1.
        /// </summary>
        private void SetIsSelectedIndex()
        {
            if (_tempSelectedValue == null ||
                (_multiSelectWindowClosed && ((AdvancedSearchCtrlViewModel)ViewModel).Verb != SearchVerb.Is) || ((AdvancedSearchCtrlViewModel)ViewModel).SecondValue is IEnumerable == false)
            {
                ViewModel.SelectedIndex = -1;
                return;
            }

            // The Cast throws if any item is not a record model. Called from the completion
            // handler, that exception is absorbed by its catch.
            var list = ((IEnumerable)((AdvancedSearchCtrlViewModel)ViewModel).SecondValue).Cast<IAdvancedSearchMultiSelectWndwRecordModel>().ToList();

            for (var i = 0; i < list.Count; ++i)
            {
                if (_tempSelectedValue.Id != list[i].Id)
                    continue;
 
                ViewModel.SearchText = string.Empty;
                ViewModel.SelectedIndex = i;
                return;
            }
            ViewModel.SelectedIndex = -1;
        }

        /// <summary>
        /// Runs off the UI thread; a search already under way runs to the end, and if a cancel
        /// was flagged meanwhile its result is then dropped as cancelled.
        /// </summary>
        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            if (((BackgroundWorker)sender).CancellationPending == true)
            {
                e.Cancel = true;
                return;
            }

            // GetListBoxData runs here, on the worker thread, and reads search text and selections
            // from the view model. The argument, which is the combo box or null, is carried
            // through to the completion handler as ControlResult.
            e.Result = new BackGroundWorkResult()
            {
                WorkResult = GetListBoxData(),
                ControlResult = e.Argument
            };
            // A cancel requested while the query was running marks the run as cancelled, so the
            // completion handler drops the result it would otherwise apply.
            if (((BackgroundWorker)sender).CancellationPending)
                e.Cancel = true;
        }

        /// <summary>
        /// Closing the window drops any parked request. If a cancel is already pending, nothing
        /// more is done; otherwise a running load is cancelled.
        /// </summary>
        private void OnMultiSelectWindowClosed(object sender, EventArgs e)
        {
            _searchPending = false;
            if (_backgroundWorker == null || _backgroundWorker.CancellationPending)
                return;
            _multiSelectWindowClosed = true;
            if (_backgroundWorker.IsBusy)
                _backgroundWorker.CancelAsync();
            _multiSelectWindowClosed = false;
        }

        /// <summary>
        /// A null sender only resets _itemSelected. Changes made while results are being applied
        /// are ignored. Any other change copies the combo box text into SearchText and reloads
        /// without a control, so no loading message appears.
        /// </summary>
        private void OnIsweldaVoComboBoxTextChanged(object sender, EventArgs e)
        {
            if (sender == null)
            {
                _itemSelected = false;
                return;
            }

            if (_itemSelected)
            {
                // After picking an item, the combo box text is non-empty, so the change is skipped
                // and the flag reset. If the text is empty while items exist, the handler falls
                // through and searches.
                if (!(string.IsNullOrEmpty(((weldaVoComboBox) sender).Text) && ((weldaVoComboBox) sender).Items.Count > 0))
                {
                    _itemSelected = false;
                    return;
                }
            }

            if (postBackgroundWorkInProgress)
            {
                return;
            }

            ViewModel.SearchText = ((weldaVoComboBox) sender).Text;
            SetListBoxData();
        }

        /// <summary>
        /// Marks SelectedValueChanged unless the change came from a verb switch, and notifies
        /// listeners only outside result application. _itemSelected is set when the combo box holds
        /// a non-null SelectedValue or has no ItemsSource.
        /// </summary>
        private void OnIsweldaVoComboBoxSelectionChanged(object sender, EventArgs e)
        {
            _itemSelected = false;
            if (!ViewModel.VerbChanged)
                ViewModel.SelectedValueChanged = true;

            if (!postBackgroundWorkInProgress)
            {
                SelectedItemsChanged?.Invoke(this, EventArgs.Empty);
            }

            if (sender == null || ((((weldaVoComboBox)sender).SelectedValue == null) && (((weldaVoComboBox)sender).ItemsSource != null)))
                return;
            _itemSelected = true;
        }

        /// <summary>
        /// Applies the verb already held by the view model once the view has loaded.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            SetUpViewByVerb(GetVerbValue());
        }

        /// <summary>
        /// A null verb is ignored. VerbChanged is set before setup, so selection changes made
        /// during setup do not mark SelectedValueChanged.
        /// </summary>
        private void OnSearchVerbChanged(object sender, object e)
        {
            if (e == null)
            {
                return;
            }

            ViewModel.VerbChanged = true;
            SetUpViewByVerb(e);
        }

        /// <summary>
        /// Returns the boxed verb from the cached view model, or null when the current view model
        /// is not an AdvancedSearchCtrlViewModel.
        /// </summary>
        private object GetVerbValue()
        {
            return _viewModel is AdvancedSearchCtrlViewModel ? _advancedSearchCtrlViewModel.Verb : null;
        }

        /// <summary>
        /// Cancels any running load first, so results for the previous verb are dropped. A null,
        /// undefined or None verb hides all three panels. Otherwise the search text and the
        /// starts-with option are reset, and Is or IsOneOf builds its own panel.
        /// </summary>
        private void SetUpViewByVerb(object verb)
        {
            if (_backgroundWorker.IsBusy)
                _backgroundWorker.CancelAsync();

            if (ViewModel == null)
                return;

            SetUpSelectedItem();
            // Enum.IsDefined accepts either a boxed SearchVerb or a matching underlying value.
            // Enum.Parse on ToString then yields the member for the None comparison.
            if (verb == null || !Enum.IsDefined(typeof(SearchVerb), verb) || (SearchVerb)Enum.Parse(typeof(SearchVerb), verb.ToString()) == SearchVerb.None)
            {
                ViewModel.IsOneOf = Visibility.Hidden;
                ViewModel.TextContains = Visibility.Hidden;
                ViewModel.Is = Visibility.Hidden;
                return;
            }

            ViewModel.SearchText = string.Empty;
            ViewModel.ContainsRadioButtonIsChecked = true;
            ViewModel.StartsWithRadioButtonIsChecked = false;
            if (verb is SearchVerb)
            {
                switch ((SearchVerb)verb)
                {
                    case SearchVerb.Is:
                        ViewModel.TextContainsText = string.Empty;
                        SetUpIsView();
                        return;
                    case SearchVerb.IsOneOf:
                        ViewModel.TextContainsText = string.Empty;
                        SetUpIsOneOfView();
                        return;
                    // Verbs defined but not handled here, such as Contains, end with all three
                    // panels hidden.
                    default:
                        ViewModel.IsOneOf = Visibility.Hidden;
                        ViewModel.TextContains = Visibility.Hidden;
                        ViewModel.Is = Visibility.Hidden;
                        break;
                }
            }
            else
            {
                ViewModel.IsOneOf = Visibility.Hidden;
                ViewModel.TextContains = Visibility.Hidden;
                ViewModel.Is = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Works out the record to show from whatever selection exists, puts its Id into the search
        /// text, clears the old list, makes the Is panel visible and starts a load. The new list
        /// then reselects that record through SetIsSelectedIndex.
        /// </summary>
        private void SetUpIsView()
        {
            _tempSelectedValue = null;
            if (ViewModel.SelectedValue is IAdvancedSearchMultiSelectWndwRecordModel recordModel)
            {
                _tempSelectedValue = recordModel;
            }
            else if (ViewModel.SelectedValue is string)
            {
                // A plain string selection is wrapped as a WUser record with that id, so the
                // string is treated as a user identifier.
                _tempSelectedValue = new AdvancedSearchMultiSelectWndwRecordModel() { Object = new WUser() { id = (string)ViewModel.SelectedValue } };
            }
            else if (ViewModel.SelectedItems != null && ViewModel.SelectedItems.Count > 0)
            {
                if (ViewModel.SelectedItems[0] is IAdvancedSearchMultiSelectWndwRecordModel ctrlRecordModel)
                {
                    _tempSelectedValue = ctrlRecordModel;
                    // Switching from IsOneOf keeps only the first selected item; the rest of the
                    // list is discarded and the button text is refreshed.
                    ViewModel.SelectedItems = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
                    SetUpSelectedItem();
                }
            }
            if (_tempSelectedValue != null)
                ViewModel.SearchText = _tempSelectedValue.Id;

            if (ViewModel is AdvancedSearchCtrlViewModel viewModel && viewModel.SecondValue != null)
                viewModel.SecondValue = null;
            ViewModel.SelectedValue = _tempSelectedValue;
            ViewModel.IsOneOf = Visibility.Hidden;
            ViewModel.TextContains = Visibility.Hidden;
            ViewModel.Is = Visibility.Visible;
            SetListBoxData();
        }

        /// <summary>
        /// A single record becomes a one-item list and SelectedValue is cleared. A null or empty
        /// list becomes a new empty list. Unlike SetUpIsView, no load is started here.
        /// </summary>
        private void SetUpIsOneOfView()
        {
            if (ViewModel.SelectedValue is IAdvancedSearchMultiSelectWndwRecordModel ctrlRecordModel)
            {
                ViewModel.SelectedItems = new List<IAdvancedSearchMultiSelectWndwRecordModel>() { ctrlRecordModel };
                ViewModel.SelectedValue = null;
            }
            else if (ViewModel.SelectedItems == null || ViewModel.SelectedItems.Count == 0)
            {
                ViewModel.SelectedItems = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
            }
            SetUpSelectedItem();
            ViewModel.IsOneOf = Visibility.Visible;
            ViewModel.TextContains = Visibility.Hidden;
            ViewModel.Is = Visibility.Hidden;
        }

        /// <summary>
        /// Passing the combo box shows the "loading" message and clears the old list first. Only
        /// one search runs at a time: if one is still running, this call cancels it and the newest
        /// request is started once the running one has completed.
        /// </summary>
        private void SetListBoxData(object control = null)
        {
            if (control is weldaVoComboBox comboBox)
            {
                if (_viewModel is AdvancedSearchMultiSelectCtrlViewModel viewModel)
                {
                    comboBox.weldaVoNoRecordsMessage = WeldaVoRes.COMMON_LOADING_LABEL;
                    viewModel.SecondValue = null;
                    viewModel.SelectedValue = _tempSelectedValue;
                }
            }

            if (_backgroundWorker == null)
                return;
            if (_backgroundWorker.IsBusy)
            {
                _searchPending = true;
                // Keeps the control from an earlier parked request when this call passes none, so
                // a request for the loading message is not lost.
                _pendingSearchControl = control ?? _pendingSearchControl;
                _backgroundWorker.CancelAsync();
            }
            // After CancelAsync the worker stays busy until its completion handler runs. This
            // return leaves the newest request parked, and StartPendingSearch replays it from
            // there.
            if (_backgroundWorker.IsBusy && _backgroundWorker.CancellationPending)
                return;

            if (_viewModel is AdvancedSearchMultiSelectCtrlViewModel ctrlvm)
            {
                // For IsOneOf the selections are copied before the list and SelectedItems are
                // emptied, then restored from the copies. The copies all have Selected set to
                // true.
                if (ctrlvm.Verb == SearchVerb.IsOneOf)
                {
                    var selectedItemsCopy = GetCopyOfSelectedItems();
                    ctrlvm.SelectedItems = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
                    ctrlvm.SecondValue = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
                    ctrlvm.SelectedItems = selectedItemsCopy;
                }
                SetSpinner(true);
                // RunWorkerAsync throws InvalidOperationException if the worker is busy, so the
                // busy check is repeated just before starting. No load starts unless the view
                // model is an AdvancedSearchMultiSelectCtrlViewModel.
                if (_backgroundWorker.IsBusy)
                    _backgroundWorker.CancelAsync();
                if (_backgroundWorker.IsBusy && _backgroundWorker.CancellationPending)
                    return;
                _backgroundWorker.RunWorkerAsync(control);
            }
        }

        /// <summary>
        /// Builds new record models that share each original's Object and have Selected set to
        /// true. A missing view model or list gives an empty list.
        /// </summary>
        private List<IAdvancedSearchMultiSelectWndwRecordModel> GetCopyOfSelectedItems()
        {
            var selectedItems = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
            if (_viewModel == null || _viewModel.SelectedItems == null)
                return selectedItems;
            foreach (IAdvancedSearchMultiSelectWndwRecordModel iAdvancedSearchMultiSelectWndwRecordModel in _viewModel.SelectedItems)
            {
                selectedItems.Add(new AdvancedSearchMultiSelectWndwRecordModel()
                {
                    Object = iAdvancedSearchMultiSelectWndwRecordModel.Object,
                    Selected = true
                });
            }
            return selectedItems;
        }

        /// <summary>
        /// No spinner is used for the Is verb. While loading, the records list is hidden behind the
        /// spinner, and it is shown again when the spinner stops.
        /// </summary>
        private void SetSpinner(bool begin)
        {
            if (((AdvancedSearchCtrlViewModel)ViewModel).Verb == SearchVerb.Is)
                return;
            if (_spinnerPresenter == null || ViewModel == null)
                return;
            if (begin)
            {
                ViewModel.RecordsListBoxVisibility = Visibility.Hidden;
                _spinnerPresenter.Begin();
            }
            else
            {
                _spinnerPresenter.Stop();
                ViewModel.RecordsListBoxVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Null counts as invalid. Other values are checked with Enum.IsDefined against
        /// WSProfileAttributeID.
        /// </summary>
        private bool IsValidWsProfileAttributeValue(object id)
        {
            if (id == null)
            {
                return false;
            }

            return Enum.IsDefined(typeof(WSProfileAttributeID), id);
        }

        /// <summary>
        /// Parses through ToString, so either an enum value or its name works. Callers check
        /// IsValidWsProfileAttributeValue first, because Parse throws on an undefined name.
        /// </summary>
        private WSProfileAttributeID ConvertToWsProfileAttributeId(object id)
        {
            return (WSProfileAttributeID)Enum.Parse(typeof(WSProfileAttributeID), id.ToString());
        }

        /// <summary>
        /// Maps the fourteen custom profile attributes handled here (1 to 12, 29 and 30) to their
        /// custom attribute type. Any other id returns null.
        /// </summary>
        private object GetCusomAttributeType(WSProfileAttributeID wSProfileAttributeID)
        {
            switch (wSProfileAttributeID)
            {
                case WSProfileAttributeID.imProfileCustom1:
                    return WCustomAttributType.WD_CUSTOM1;
                case WSProfileAttributeID.imProfileCustom2:
                    return WCustomAttributType.WD_CUSTOM2;
                case WSProfileAttributeID.imProfileCustom3:
                    return WCustomAttributType.WD_CUSTOM3;
                case WSProfileAttributeID.imProfileCustom4:
                    return WCustomAttributType.WD_CUSTOM4;
                case WSProfileAttributeID.imProfileCustom5:
                    return WCustomAttributType.WD_CUSTOM5;
                case WSProfileAttributeID.imProfileCustom6:
                    return WCustomAttributType.WD_CUSTOM6;
                case WSProfileAttributeID.imProfileCustom7:
                    return WCustomAttributType.WD_CUSTOM7;
                case WSProfileAttributeID.imProfileCustom8:
                    return WCustomAttributType.WD_CUSTOM8;
                case WSProfileAttributeID.imProfileCustom9:
                    return WCustomAttributType.WD_CUSTOM9;
                case WSProfileAttributeID.imProfileCustom10:
                    return WCustomAttributType.WD_CUSTOM10;
                case WSProfileAttributeID.imProfileCustom11:
                    return WCustomAttributType.WD_CUSTOM11;
                case WSProfileAttributeID.imProfileCustom12:
                    return WCustomAttributType.WD_CUSTOM12;
                case WSProfileAttributeID.imProfileCustom29:
                    return WCustomAttributType.WD_CUSTOM29;
                case WSProfileAttributeID.imProfileCustom30:
                    return WCustomAttributType.WD_CUSTOM30;
            }

            return null;
        }

        /// <summary>
        /// Runs on the worker thread. Returns an empty list when the server, REST agency or view
        /// model is missing, or when the Id is not a valid attribute. Subclass lookups pass
        /// ThirdValue as the parent, and custom lookups also pass the attribute type. Ids not
        /// listed here return an empty list.
        /// </summary>
        private List<IAdvancedSearchMultiSelectWndwRecordModel> GetListBoxData()
        {
            var ctrlRecordModels = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
            if (_server == null || _server.RestAgency == null || ViewModel == null ||
                IsValidWsProfileAttributeValue(_advancedSearchCtrlViewModel?.Id) == false)
                return new List<IAdvancedSearchMultiSelectWndwRecordModel>();
            switch (ConvertToWsProfileAttributeId(_advancedSearchCtrlViewModel.Id))
            {
                case WSProfileAttributeID.imProfileAuthor:
                case WSProfileAttributeID.imProfileOperator:
                case WSProfileAttributeID.imProfileType:
                case WSProfileAttributeID.imProfileClass:
                case WSProfileAttributeID.imProfileLastUser:
                case WSProfileAttributeID.PROFILE_ANYUSER:
                    ctrlRecordModels = GetData(ViewModel.SearchText, ConvertToWsProfileAttributeId(_advancedSearchCtrlViewModel.Id), _server.RestAgency);
                    break;
                case WSProfileAttributeID.imProfileSubClass:
                    ctrlRecordModels = GetData(ViewModel.SearchText, ConvertToWsProfileAttributeId(_advancedSearchCtrlViewModel.Id), _server.RestAgency, _advancedSearchCtrlViewModel.ThirdValue);
                    break;
                case WSProfileAttributeID.imProfileCustom1:
                case WSProfileAttributeID.imProfileCustom2:
                case WSProfileAttributeID.imProfileCustom3:
                case WSProfileAttributeID.imProfileCustom4:
                case WSProfileAttributeID.imProfileCustom5:
                case WSProfileAttributeID.imProfileCustom6:
                case WSProfileAttributeID.imProfileCustom7:
                case WSProfileAttributeID.imProfileCustom8:
                case WSProfileAttributeID.imProfileCustom9:
                case WSProfileAttributeID.imProfileCustom10:
                case WSProfileAttributeID.imProfileCustom11:
                case WSProfileAttributeID.imProfileCustom12:
                case WSProfileAttributeID.imProfileCustom29:
                case WSProfileAttributeID.imProfileCustom30:
                    if (GetCusomAttributeType(ConvertToWsProfileAttributeId(_advancedSearchCtrlViewModel.Id)) == null)
                    {
                        ctrlRecordModels = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
                        break;
                    }
                    ctrlRecordModels = GetData(ViewModel.SearchText, ConvertToWsProfileAttributeId(_advancedSearchCtrlViewModel.Id), _server.RestAgency, _advancedSearchCtrlViewModel.ThirdValue, GetCusomAttributeType(ConvertToWsProfileAttributeId(_advancedSearchCtrlViewModel.Id)));
                    break;
            }

            return ctrlRecordModels;
        }

        /// <summary>
        /// Builds the REST query parameters. For user, type and class lookups with the text "smi",
        /// contains mode sends "smi" and starts-with mode sends "smi*"; empty text sends "*".
        /// Custom attributes send a match type plus the raw text. For empty text, a cloud server
        /// receives "*" and other servers receive no query at all.
        /// </summary>
        private IWRestQuery GetResQuery(string query, WSProfileAttributeID wSProfileAttributeID, object parentIdAlias)
        {
            var restQuery = new WRestQuery();
            switch (wSProfileAttributeID)
            {
                case WSProfileAttributeID.imProfileAuthor:
                case WSProfileAttributeID.imProfileOperator:
                case WSProfileAttributeID.imProfileType:
                case WSProfileAttributeID.imProfileClass:
                case WSProfileAttributeID.imProfileSubClass:
                case WSProfileAttributeID.imProfileLastUser:
                case WSProfileAttributeID.PROFILE_ANYUSER:
                    SetQueryParByContainsOption(wSProfileAttributeID, restQuery, query);
                    break;
                case WSProfileAttributeID.imProfileCustom1:
                case WSProfileAttributeID.imProfileCustom2:
                case WSProfileAttributeID.imProfileCustom3:
                case WSProfileAttributeID.imProfileCustom4:
                case WSProfileAttributeID.imProfileCustom5:
                case WSProfileAttributeID.imProfileCustom6:
                case WSProfileAttributeID.imProfileCustom7:
                case WSProfileAttributeID.imProfileCustom8:
                case WSProfileAttributeID.imProfileCustom9:
                case WSProfileAttributeID.imProfileCustom10:
                case WSProfileAttributeID.imProfileCustom11:
                case WSProfileAttributeID.imProfileCustom12:
                case WSProfileAttributeID.imProfileCustom29:
                case WSProfileAttributeID.imProfileCustom30:

                    SetQueryParByContainsOption(wSProfileAttributeID, restQuery, query);
                    if (_server.CloudWeldaVo)
                    {
                        restQuery.Add("query", string.IsNullOrEmpty(query) ? "*" : query);
                    }
                    else if (!_server.CloudWeldaVo && !string.IsNullOrEmpty(query))
                    {
                        restQuery.Add("query", query);
                    }
                    break;
            }

            // Only Custom2 sends a parent alias, and only when the alias text is non-empty.
            if (wSProfileAttributeID == WSProfileAttributeID.imProfileCustom2 && parentIdAlias != null && !string.IsNullOrEmpty(parentIdAlias.ToString()))
                restQuery.Add("parent_alias", parentIdAlias.ToString());
            // Each request is capped at 125 records.
            restQuery.Add("limit", 125);
            return restQuery;
        }

        /// <summary>
        /// User, type and class lookups express the match mode through a trailing wildcard in the
        /// query. Custom attributes express it through a separate query_match_type parameter, and
        /// GetResQuery adds their query text itself.
        /// </summary>
        private void SetQueryParByContainsOption(WSProfileAttributeID wSProfileAttributeID, IWRestQuery restQuery, string query)
        {
            switch (wSProfileAttributeID)
            {
                case WSProfileAttributeID.imProfileAuthor:
                case WSProfileAttributeID.imProfileOperator:
                case WSProfileAttributeID.imProfileType:
                case WSProfileAttributeID.imProfileClass:
                case WSProfileAttributeID.imProfileSubClass:
                case WSProfileAttributeID.imProfileLastUser:
                case WSProfileAttributeID.PROFILE_ANYUSER:
                    if (_viewModel.ContainsRadioButtonIsChecked)
                        restQuery.Add("query", string.IsNullOrEmpty(query) ? "*" : query);
                    else
                        restQuery.Add("query", string.IsNullOrEmpty(query) ? "*" : query + "*");
                    break;
                case WSProfileAttributeID.imProfileCustom1:
                case WSProfileAttributeID.imProfileCustom2:
                case WSProfileAttributeID.imProfileCustom3:
                case WSProfileAttributeID.imProfileCustom4:
                case WSProfileAttributeID.imProfileCustom5:
                case WSProfileAttributeID.imProfileCustom6:
                case WSProfileAttributeID.imProfileCustom7:
                case WSProfileAttributeID.imProfileCustom8:
                case WSProfileAttributeID.imProfileCustom9:
                case WSProfileAttributeID.imProfileCustom10:
                case WSProfileAttributeID.imProfileCustom11:
                case WSProfileAttributeID.imProfileCustom12:
                case WSProfileAttributeID.imProfileCustom29:
                case WSProfileAttributeID.imProfileCustom30:
                    if (_viewModel.ContainsRadioButtonIsChecked)
                        restQuery.Add("query_match_type", "contains");
                    else
                        restQuery.Add("query_match_type", "starts_with");
                    break;
            }
        }

        /// <summary>
        /// Anything other than an object array from the API, including null, gives an empty list.
        /// With empty text, the current selections are placed first as Selected copies and matching
        /// server records are skipped to avoid duplicates. With text, matching server records are
        /// flagged Selected instead.
        /// </summary>
        private List<IAdvancedSearchMultiSelectWndwRecordModel> GetData(string query, WSProfileAttributeID wSProfileAttributeID, IWRestAgency agency, object parentIdAlias = null, object customAttributeType = null)
        {
            var data = ExecuteApiCall(wSProfileAttributeID, (WRestQuery)GetResQuery(query, wSProfileAttributeID, parentIdAlias), agency, customAttributeType, parentIdAlias) as object[];
            if (data != null)
            {
                var ctrlRecordModels = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
                // IsOneOf compares against the SelectedItems list; every other verb uses the
                // single SelectedValue.
                InsertSelectedItems(((AdvancedSearchCtrlViewModel)ViewModel).Verb == SearchVerb.IsOneOf ? _viewModel.SelectedItems : _viewModel.SelectedValue, ctrlRecordModels, query);
                foreach (var t in data)
                {
                    var result = new AdvancedSearchMultiSelectWndwRecordModel() { Object = t};
                    if (string.IsNullOrEmpty(query) && RecordIsInSelectedItems(result))
                        continue;
                    result.Selected = RecordIsInSelectedItems(result);

                    ctrlRecordModels.Add(result);
                }

                // Selected records come first, then records ordered by DisplayText, then by Id.
                // For example, selected Z followed by unselected A and B gives Z, A, B.
                return ctrlRecordModels.OrderByDescending(a => a.Selected).ThenBy(b => b.DisplayText).ThenBy(c => c.Id).ToList();
            }
            return new List<IAdvancedSearchMultiSelectWndwRecordModel>().OrderBy(a => a.Selected).ThenBy(b => b.DisplayText).ThenBy(c => c.Id).ToList();
        }

        /// <summary>
        /// Adds nothing when search text is present or nothing is selected. Is adds one copy of a
        /// record-model SelectedValue; other verbs add a copy of each list item. A value of the
        /// wrong shape adds nothing.
        /// </summary>
        private void InsertSelectedItems(object selectedItems, List<IAdvancedSearchMultiSelectWndwRecordModel> result, string query)
        {
            if (!string.IsNullOrEmpty(query) || selectedItems == null)
                return;
            if (((AdvancedSearchCtrlViewModel)ViewModel).Verb == SearchVerb.Is)
            {
                if (!(selectedItems is IAdvancedSearchMultiSelectWndwRecordModel ctrlRecordModel))
                    return;
                result.Add(new AdvancedSearchMultiSelectWndwRecordModel()
                {
                    Object = ctrlRecordModel.Object,
                    Selected = true
                });
            }
            else
            {
                if (!(selectedItems is IList selectedItem))
                    return;
                foreach (IAdvancedSearchMultiSelectWndwRecordModel selectedIt in selectedItem.Cast<IAdvancedSearchMultiSelectWndwRecordModel>().ToList())
                {
                    result.Add(new AdvancedSearchMultiSelectWndwRecordModel()
                    {
                        Object = selectedIt.Object,
                        Selected = true
                    });
                }
            }
        }

        /// <summary>
        /// Returns false for a null record or an absent selection. Is compares against
        /// SelectedValue alone; other verbs compare against SelectedItems. Ordering that list by Id
        /// does not change the result.
        /// </summary>
        private bool RecordIsInSelectedItems(IAdvancedSearchMultiSelectWndwRecordModel @record)
        {
            if (@record == null)
                return false;
            if ((((AdvancedSearchCtrlViewModel)ViewModel).Verb == SearchVerb.IsOneOf && _viewModel?.SelectedItems == null) ||
                (((AdvancedSearchCtrlViewModel)ViewModel).Verb == SearchVerb.Is && _viewModel?.SelectedValue == null))
                return false;
            List<IAdvancedSearchMultiSelectWndwRecordModel> selectedItems;
            if (((AdvancedSearchCtrlViewModel)ViewModel).Verb == SearchVerb.Is)
            {
                if (!(_viewModel.SelectedValue is IAdvancedSearchMultiSelectWndwRecordModel recordModel))
                    return false;
                return IsRecordInSelectedItems(new List<IAdvancedSearchMultiSelectWndwRecordModel>()
                {
                    recordModel
                }, @record);
            }
            selectedItems = _viewModel.SelectedItems?.Cast<IAdvancedSearchMultiSelectWndwRecordModel>().OrderBy(a => a.Id).ToList();
            if (selectedItems == null)
                return false;
            return IsRecordInSelectedItems(selectedItems, @record);
        }

        /// <summary>
        /// Ids are compared after trimming, so " 12" matches "12". When both records wrap custom
        /// attributes, ParentId must also match, so the same id under a different parent is treated
        /// as a different record.
        /// </summary>
        private bool IsRecordInSelectedItems(List<IAdvancedSearchMultiSelectWndwRecordModel> selectedItems, IAdvancedSearchMultiSelectWndwRecordModel @record)
        {
            if (selectedItems == null)
                return false;
            foreach (var selectedItem in selectedItems)
            {
                if (@record.Object is IWCustomAttribute && selectedItem.Object is IWCustomAttribute)
                {
                    if (@record.Id.Trim() != selectedItem.Id.Trim() || @record.ParentId != selectedItem.ParentId)
                        continue;
                    return true;
                }

                if (@record.Id.Trim() == selectedItem.Id.Trim())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Routes the query to the agent for the attribute. A subclass lookup without a parent
        /// alias returns null, which GetData turns into an empty list. Document types use the
        /// logged-in user's preferred database.
        /// </summary>
        private object ExecuteApiCall(WSProfileAttributeID wSProfileAttributeID, WRestQuery restQuery, IWRestAgency agency, object customAttributeType = null, object parentIdAlias = null)
        {
            switch (wSProfileAttributeID)
            {
                case WSProfileAttributeID.imProfileAuthor:
                case WSProfileAttributeID.imProfileOperator:
                case WSProfileAttributeID.imProfileLastUser:
                case WSProfileAttributeID.PROFILE_ANYUSER:
                    return agency.UserAgent.LookupUsers(restQuery);
                case WSProfileAttributeID.imProfileClass:
                    return agency.DocumentAgent.GetDocumentClasses(restQuery);
                case WSProfileAttributeID.imProfileSubClass:
                    if (parentIdAlias != null && !string.IsNullOrEmpty(parentIdAlias.ToString()))
                        return agency.DocumentAgent.GetDocumentSubClasses(parentIdAlias.ToString(), restQuery);
                    else
                        return null;
                case WSProfileAttributeID.imProfileType:
                    return agency.MiscAgent.GetDocumentTypes(_server?.LoginUser?.preferred_database, restQuery);
                // Reached by the custom attribute ids. The cast relies on GetListBoxData passing a
                // non-null attribute type for those ids.
                default:
                    return agency.SearchAgent.SearchCustomProperty((WCustomAttributType)customAttributeType, restQuery);
            }
        }

        /// <summary>
        /// Non-empty text is always returned as given. When the control is disabled, the text is
        /// returned even if empty. When it is enabled and the text is empty, Is gets the combo box
        /// watermark, IsOneOf gets an empty string, Contains gets the text box watermark, and any
        /// other verb gets an empty string.
        /// </summary>
        private string GetWaterMarkDisplayText(bool enable, string text)
        {
            var waterMarkDisplayText = string.Empty;
            if (ViewModel == null)
                return waterMarkDisplayText;
            if (!(ViewModel is AdvancedSearchCtrlViewModel ctrlViewModel))
                return waterMarkDisplayText;
            waterMarkDisplayText = text;
            if (!enable)
                return waterMarkDisplayText;
            if (!string.IsNullOrEmpty(text))
                return waterMarkDisplayText;
            switch (ctrlViewModel.Verb)
            {
                case SearchVerb.Is:
                    waterMarkDisplayText = DEFAULTIMANGECBOWATERMARKTEXT;
                    break;
                case SearchVerb.IsOneOf:
                    waterMarkDisplayText = string.Empty;
                    break;
                case SearchVerb.Contains:
                    waterMarkDisplayText = DEFAULTIMANGETEXTBXWATERMARKTEXT;
                    break;
            }
            return waterMarkDisplayText;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resets the search text, the match mode, the loaded list and the verb's own value, then
        /// reruns verb setup. For Is, that rerun starts a fresh load.
        /// </summary>
        public void ClearCtrl()
        {
            if (ViewModel == null)
                return;
            ViewModel.SearchText = string.Empty;
            ViewModel.ContainsRadioButtonIsChecked = true;
            ViewModel.StartsWithRadioButtonIsChecked = false;
            ((AdvancedSearchCtrlViewModel)ViewModel).SecondValue = null;
            switch (((AdvancedSearchCtrlViewModel)ViewModel).Verb)
            {
                case SearchVerb.Is:
                    ViewModel.SelectedValue = null;
                    break;
                case SearchVerb.IsOneOf:
                    ViewModel.SelectedItems = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
                    break;
                case SearchVerb.Contains:
                    ViewModel.TextContainsText = string.Empty;
                    break;
            }
            SetUpViewByVerb(((AdvancedSearchCtrlViewModel)ViewModel).Verb);
        }

        /// <summary>
        /// Does nothing while the control is disabled. Otherwise the button lists the selected
        /// DisplayText values joined by a comma and a space, so A and B give "A, B". An empty
        /// selection shows the given text, or the default prompt when that text is empty.
        /// </summary>
        public void SetUpSelectedItem(string text = "")
        {
            if (!_viewModel.IsEnabled)
                return;
            _viewModel.SelectValuesButtonText = string.Empty;
            if (_viewModel.SelectedItems == null || _viewModel.SelectedItems.Count == 0)
            {
                _viewModel.SelectValuesButtonText = string.IsNullOrEmpty(text) ? DEFAULTSELECTEDBUTTONTEXT : text;
                return;
            }

            foreach (IAdvancedSearchMultiSelectWndwRecordModel selectedItem in _viewModel.SelectedItems)
            {
                _viewModel.SelectValuesButtonText = string.IsNullOrEmpty(_viewModel.SelectValuesButtonText) ? selectedItem.DisplayText : _viewModel.SelectValuesButtonText + ", " + selectedItem.DisplayText;
            }
        }

        /// <summary>
        /// Does nothing without a view or an AdvancedSearchCtrlViewModel. Otherwise it rebuilds the
        /// panels for the current verb.
        /// </summary>
        public void SetUpView()
        {
            if (_view == null || !(ViewModel is AdvancedSearchCtrlViewModel ctrlViewModel))
                return;
            SetUpViewByVerb(ctrlViewModel.Verb);
        }

        /// <summary>
        /// Is toggles the combo box and clears its value when disabled. IsOneOf clears the
        /// selections when disabled and keeps the watermark, because SetUpSelectedItem returns
        /// early once IsEnabled is false; when enabled it rebuilds the button text. Contains
        /// toggles only the text box.
        /// </summary>
        public void Enable(bool enable, string text = "")
        {
            if (ViewModel == null)
                return;
            if (!(ViewModel is AdvancedSearchCtrlViewModel ctrlViewModel))
                return;
            var waterMarkDisplayText = GetWaterMarkDisplayText(enable, text);
            switch (ctrlViewModel.Verb)
            {
                case SearchVerb.Is:
                    ViewModel.IsWeldavoComboBoxEnabled = enable;
                    ViewModel.IsWeldavoComboBoxWaterMarkText = waterMarkDisplayText;
                    if (enable)
                        break;
                    ViewModel.SelectedValue = null;
                    break;
                case SearchVerb.IsOneOf:
                    ViewModel.IsEnabled = enable;
                    if (!enable)
                    {
                        ViewModel.SelectedItems = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
                        ViewModel.SelectValuesButtonText = waterMarkDisplayText;
                    }
                    SetUpSelectedItem(text);
                    break;
                case SearchVerb.Contains:
                    ViewModel.ConWeldavoTextBoxEnabled = enable;
                    ViewModel.ConWeldavoTextBoxWaterMarkText = waterMarkDisplayText;
                    break;
            }
        }

        /// <summary>
        /// Does nothing without a view; otherwise the view itself decides which element receives
        /// focus.
        /// </summary>
        public void SetInitialFocus()
        {
            if (_view == null)
                return;
            _view.SetInitialFocus();
        }

        /// <summary>
        /// Does nothing when called with false. Otherwise it disposes the worker and clears the
        /// view's data context, so the view no longer binds to this view model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            _backgroundWorker?.Dispose();
            _view.ViewDataContext = null;
        }

        /// <summary>
        /// Follows the standard dispose pattern; suppressing finalization tells the runtime that no
        /// finalizer run is needed for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
