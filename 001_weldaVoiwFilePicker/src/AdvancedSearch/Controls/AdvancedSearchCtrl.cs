/*
 * Hosts one advanced-search row: a criteria combo box (PartComboBox) whose items come from the
 * SearchCriteriaDataView resource, plus one inner editor that Add places in ControlParent. Add
 * subscribes to whichever events the inner editor supports, and the row re-raises them along with
 * its own criteria selection, text, removal and filter events, so a listener only needs to watch
 * this control. The isGotFocus and isGotFocusSelectedValue flags are shared between the focus
 * handler and the selection, text and refresh handlers, so that the clear-and-restore done on
 * focus does not start a search. Id sets the automation ids and also marks the row whose id is
 * AdvSrcAddSearchCriteria, which gets its own handling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    public partial class AdvancedSearchCtrl : IAdvancedSearchCtrl
    {
        /// <summary>
        /// Settable creation hook; AdvancedSearchCtrlFactory gets every row through it, so
        /// assigning another delegate changes what the factory builds.
        /// </summary>
        public static Func<IAdvancedSearchCtrl> CreateInstance { get; set; } = () => new AdvancedSearchCtrl();
        /// <summary>
        /// Backing value for Id; its text is the prefix of the automation ids set in the Id setter.
        /// </summary>
        private object _id;
        public string AutomationId { get; set; } = "AdvancedSearchCtrlCloseButton";

        public AdvancedSearchCtrl()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the CollectionViewSource is looked up among
            // the resources that call loads.
            InitializeSearchCriteriaDataView();
        }

        private CollectionViewSource SearchCriteriaDataView { get; set; }
        private CollectionViewSource SearchVerbsDataView { get; set; }

        private void InitializeSearchCriteriaDataView()
        {
            // If the resource is not found, the method returns at once and SearchCriteriaDataView
            // stays null.
            if (!(FindResource("SearchCriteriaDataView") is CollectionViewSource viewSource)) return;
            SearchCriteriaDataView = viewSource;
            // Items are ordered ascending by FirstValue, the same value whose text
            // ValidateSearchCriteria and GetSearchCriteriaText compare against.
            SearchCriteriaDataView.SortDescriptions.Add(new SortDescription("FirstValue", ListSortDirection.Ascending));
            // Whether each criteria item is shown is decided by whoever handles
            // SearchCriteriaFilter.
            SearchCriteriaDataView.Filter += SearchCriteriaDataViewOnFilter;
        }

        public string AutomationHelpText { get; set; }

        public IAdvancedSearchMultiSelectCtrlPresenter MultiSelectCtrlPresenter { get; set; }

        public object Id
        {
            get => _id;
            set
            {
                _id = value;
                // Automation ids change only when the id has non-empty text and CloseButton
                // exists; otherwise the earlier ids stay. For an id of 10, the control gets
                // 10UserControl and its close button gets 10CloseButton.
                if (_id != null && !string.IsNullOrEmpty(_id.ToString()) && this.CloseButton != null)
                {
                    this.SetValue(AutomationProperties.AutomationIdProperty, $"{_id}UserControl");
                    this.CloseButton.SetValue(AutomationProperties.AutomationIdProperty, $"{_id}CloseButton");
                }
            }
        }

        public string CriteriaText
        {
            // Reads and writes the combo box's edit text directly, without changing its selection.
            get => PartComboBox.Text;
            set => PartComboBox.Text = value;
        }

        public event EventHandler<object> SearchCriteriaChanged;
        public event EventHandler<object> SearchVerbChanged;
        public event EventHandler<object> Removed;
        public event EventHandler<FilterEventArgs> SearchCriteriaFilter;
        public event EventHandler<FilterEventArgs> SearchVerbsFilter;
        public event EventHandler<AdvancedSearchValidationEventArgs> Validation;
        public event EventHandler CriteriaTextChanged;
        public event EventHandler ValueChanged;

        /// <summary>
        /// Replaces any existing editor, because ControlParent is cleared first, so a row holds at
        /// most one inner editor. Each capability interface is tested on its own, so one editor can
        /// be wired to several events. The editor must also be a UIElement, since the final cast
        /// has no other path.
        /// </summary>
        public void Add(IFilePickerCtrl ctrl)
        {
            ControlParent.Children.Clear();
            if (ctrl is IAdvancedSearchVerbCtrl advancedSearchVerbCtrl)
            {
                advancedSearchVerbCtrl.SearchVerbChanged += OnSearchVerbChanged;
                advancedSearchVerbCtrl.ValueChanged += OnValueChanged;
            }

            if (ctrl is IAdvancedSearchVerbsFilter advancedSearchVerbsDataViewProvider)
            {
                advancedSearchVerbsDataViewProvider.SearchVerbsFilter += OnSearchVerbsFilter;
                // The editor's verb view is kept so that RefreshDataView can refresh it later.
                SearchVerbsDataView = advancedSearchVerbsDataViewProvider.SearchVerbsDataView;
            }

            if (ctrl is IAdvancedSearchValidation validation)
            {
                validation.Validation += OnValidation;
            }

            if (ctrl is IAdvancedSearchBooleanCtrl booleanCtrl)
            {
                booleanCtrl.ValueChanged += OnValueChanged;
            }

            ControlParent.Children.Add((UIElement)ctrl);
        }

        void OnValueChanged(object sender, EventArgs e)
        {
            // Forwards with the editor as sender, whereas OnValidation puts this row in the
            // sender's place.
            ValueChanged?.Invoke(sender, e);
        }

        void OnSearchVerbsFilter(object sender, FilterEventArgs e)
        {
            SearchVerbsFilter?.Invoke(sender, e);
        }

        private void OnValidation(object sender, AdvancedSearchValidationEventArgs e)
        {
            Validation?.Invoke(this, e);
        }

        /// <summary>
        /// Refreshes the criteria list first. While the focus handler is rewriting the combo box
        /// (isGotFocus), it stops there and leaves the verb list and visibility untouched.
        /// </summary>
        public void RefreshDataView()
        {
            SearchCriteriaDataView.View?.Refresh();

            if (isGotFocus)
            {
                return;
            }
            SearchVerbsDataView?.View?.Refresh();

            //Hide the last added item if it does not have any search parameter
            if (Id.ToString() == "AdvSrcAddSearchCriteria" && string.IsNullOrEmpty(PartComboBox.Text))
            {
                // Only the add-criteria row with empty text changes visibility here: it collapses
                // when no criteria item passes the filter, and it shows again once any item does.
                Visibility = PartComboBox.Items.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void OnRemoveButtonClicked(object sender, EventArgs e)
        {
            // Sends the selected criterion's value, or the row's Id when nothing is selected, so
            // listeners can tell which criterion the removed row held.
            Removed?.Invoke(this, PartComboBox.SelectedValue ?? Id);
        }


        private void OnSearchVerbChanged(object sender, object e)
        {
            // A multi-select editor is passed on as the sender so the listener can reach it; any
            // other editor is replaced by this row.
            if (sender is IAdvancedSearchMultiSelectCtrlView)
            {
                SearchVerbChanged?.Invoke(sender, e);
            }
            else
            {
                SearchVerbChanged?.Invoke(this, e);
            }
        }

        private void SearchCriteriaSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            //Should not register the selection change event while the user is editing the text
            if (isGotFocus) return;
            // Listeners get the combo box's SelectedValue, which is null when no item is selected.
            var comboBox = (lordeTo.ComboBox.weldaVoComboBox)sender;
            SearchCriteriaChanged?.Invoke(this, comboBox.SelectedValue);
        }

        private void SearchCriteriaDataViewOnFilter(object sender, FilterEventArgs e)
        {
            SearchCriteriaFilter?.Invoke(sender, e);
        }

        private void PartComboBox_OnweldaVoTextChanged(object sender, RoutedEventArgs e)
        {
            //If the GotFocus event is set with the previously selected value, the search will be fired.
            //This if condition prevents that extra search and also removing the previously selected value.
            if (isGotFocusSelectedValue)
                return;
            CriteriaTextChanged?.Invoke(sender, e);
        }

        private void PartComboBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Focus moving into the open drop-down or to an element inside the combo box is not a
            // real exit, so nothing is changed.
            if (PartComboBox.weldaVoIsDropDownOpen)
            {
                return;
            }

            if (PartComboBox.IsKeyboardFocusWithin)
            {
                return;
            }

            // On the add-criteria row, leftover typed text is cleared together with the selection,
            // because that row holds no chosen criterion.
            if (Id?.ToString() == "AdvSrcAddSearchCriteria" && !string.IsNullOrEmpty(PartComboBox.Text))
            {
                //User has selected a fulltext metadata and not selected any name
                PartComboBox.SelectedIndex = -1;
                PartComboBox.Text = string.Empty;
                return;
            }

            // Text that exactly matches an item's FirstValue is kept as typed.
            if (ValidateSearchCriteria(PartComboBox))
                return;

            // Otherwise the text reverts to the FirstValue of the criterion whose Id matches this
            // row's Id, and that Id is reselected. For example, on a row with Id 5 whose criterion
            // 5 reads Author, typing Auth reverts the text to Author. If no criterion matches, the
            // typed text stays.
            var combobox = GetSearchCriteriaText(PartComboBox, Id?.ToString());
            if (string.IsNullOrEmpty(combobox))
            {
                return;
            }
            PartComboBox.Text = combobox;
            PartComboBox.SelectedValue = Id;
        }

        private static bool ValidateSearchCriteria(lordeTo.ComboBox.weldaVoComboBox combobox)
        {
            // True when any item's FirstValue text equals the current text, compared with ordinal,
            // case-sensitive string equality.
            return ((IEnumerable<AdvancedSearchCtrlViewModel>)combobox.Items.Cast<AdvancedSearchCtrlViewModel>()).Any(viewModel => viewModel.FirstValue.ToString() == combobox.Text);
        }

        private static string GetSearchCriteriaText(lordeTo.ComboBox.weldaVoComboBox combobox, string id)
        {
            // Reads the data context's SearchCriteria list and compares ids as strings. It returns
            // an empty string when no id matches.
            var viewModel = (AdvancedSearchCtrlViewModel)combobox.DataContext;
            foreach (var result in viewModel.SearchCriteria)
            {
                if (result.Id.ToString() == id)
                {
                    return result.FirstValue.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// True only while PartComboBox_GotFocus runs. While it is set,
        /// SearchCriteriaSelectionChanged raises nothing and RefreshDataView skips the verb refresh
        /// and the visibility step.
        /// </summary>
        bool isGotFocus = false;
        /// <summary>
        /// Set only while PartComboBox_GotFocus restores the selection, so that the text event this
        /// causes does not raise CriteriaTextChanged.
        /// </summary>
        bool isGotFocusSelectedValue = false;

        private void PartComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            //Prevent the search when there is any search dropdown list is bound as an initial search criteria
            var combobox = e.OriginalSource as lordeTo.ComboBox.weldaVoComboBox;

            // With no selection there is nothing to restore, so the flags are never raised.
            if (combobox?.SelectedItem == null)
                return;

            isGotFocus = true;
            //When the GotFocus is fired, clear the previously selected value,
            //This will prevent the text edit event when the textbox is cleared 
            var testSelectedValue = combobox.SelectedValue;
            combobox.Text = string.Empty;
            //This will fire the text edit event
            isGotFocusSelectedValue = true;
            combobox.SelectedValue = testSelectedValue;
            isGotFocusSelectedValue = false;
            isGotFocus = false;
        }

        /// <summary>
        /// Gives focus to the first child that is an IAdvancedSearchCtrlView. Does nothing when
        /// ControlParent is null or empty.
        /// </summary>
        public void SetInitialFocus()
        {
            if (this.ControlParent == null || this.ControlParent.Children.Count == 0) return;
            foreach (var ele in this.ControlParent.Children)
            {
                if (ele is IAdvancedSearchCtrlView advancedSearchCtrlView)
                {
                    advancedSearchCtrlView.SetInitialFocus();
                    return;
                }
            }
        }
    }
}
