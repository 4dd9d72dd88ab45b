/*
 * Code-behind for a search-criterion control that holds a search-verb combo box and a text box and
 * reaches its host only through events. The verb list's filter, verb selection and text edits are
 * each forwarded as an event. A static, replaceable factory creates instances for callers that
 * work through IFilePickerCtrl.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    [ExcludeFromCodeCoverage]
    public partial class AdvancedSearchTextCtrl : IAdvancedSearchVerbCtrl
    {
        #region Properties

        /// <summary>
        /// Taken from the control's resources in the constructor; stays null if that resource is
        /// not a CollectionViewSource.
        /// </summary>
        public CollectionViewSource SearchVerbsDataView { get; private set; }

        #endregion

        #region Events

        public event EventHandler<object> SearchVerbChanged;
        public event EventHandler ValueChanged;
        public event EventHandler<FilterEventArgs> SearchVerbsFilter;

        #endregion

        /// <summary>
        ///     Initializes a new instance of the <see cref="AdvancedSearchTextCtrl" /> class.
        /// </summary>
        public AdvancedSearchTextCtrl()
        {
            InitializeComponent();
            InitializeSearchVerbsDataView();
        }

        private void InitializeSearchVerbsDataView()
        {
            // FindResource throws when the key is missing, so the null check only covers a
            // resource of another type.
            var view = FindResource("SearchVerbsDataView") as CollectionViewSource;
            if (view == null)
            {
                return;
            }

            SearchVerbsDataView = view;
            // Each item the view filters is passed to SearchVerbsFilter, which decides acceptance
            // through the FilterEventArgs.
            SearchVerbsDataView.Filter += SearchVerbsDataViewOnFilter;
        }

        private void SearchVerbsDataViewOnFilter(object sender, FilterEventArgs e)
        {
            SearchVerbsFilter?.Invoke(sender, e);
        }

        #region IFilePickerCtrl Members

        public string AutomationId { get; set; }

        public string AutomationHelpText { get; set; }

        #endregion
             

        #region Events Handlers

        private void SearchVerbSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox) sender;
            // Sends the combo box's SelectedValue, which can be null when nothing is selected.
            SearchVerbChanged?.Invoke(this, comboBox.SelectedValue);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ValueChanged?.Invoke(sender, e);
        }

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return, Space or Down opens a closed drop-down and marks the key handled so it goes
            // no further; while the drop-down is open these keys pass through.
            if (e.Key == Key.Return || e.Key == Key.Space || e.Key == Key.Down)
            {
                if (!TextControlComboBox.IsDropDownOpen)
                {
                    e.Handled = true;
                    TextControlComboBox.IsDropDownOpen = true;
                }
            }
        }

        private void weldaVoTextBox_weldaVoTextBoxTextChanged(object sender, RoutedEventArgs e)
        {
            // A 2-unit bottom border shows only while the text box has text.
            if (!string.IsNullOrEmpty(weldaVoTextBoxCtrl.Text))
                weldaVoTextBoxCtrlBorder.BorderThickness = new Thickness(0d, 0d, 0d, 2d);
            else
                weldaVoTextBoxCtrlBorder.BorderThickness = new Thickness(0d);
        }

        public void SetInitialFocus()
        {
            weldaVoTextBoxCtrl.Focus();
        }

        #endregion
     
        /// <summary>
        /// Settable factory; the default returns a new AdvancedSearchTextCtrl.
        /// </summary>
        public static Func<IFilePickerCtrl> CreateInstance { get; set; } = () => new AdvancedSearchTextCtrl();

        /// <summary>
        /// Explicit implementation that forwards to the element's own DataContext.
        /// </summary>
        object IFilePickerCtrl.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }
    }
}
