/*
 * Relays user actions from the value combo box, the search-verb selector and a modal select-values
 * window to outside listeners through this control's own events, so subscribers never handle the
 * WPF controls directly. A click on the select-values button builds the window and hands it out
 * before subscribing to it and showing it modally, then reports whether the dialog was canceled. A
 * reentrancy flag mutes text and selection notifications while the combo box's got-focus handler
 * runs. A pending-focus flag set by SetInitialFocus is consumed when the combo box finishes
 * loading.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using weldaVo.iwFilePicker.AdvancedSearch.Controls;
using lordeTo.ComboBox;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    /// <summary>
    /// Interaction logic for AdvancedSearchMultiSelectCtrl.xaml
    /// </summary>
    public partial class AdvancedSearchMultiSelectCtrl : UserControl, IAdvancedSearchMultiSelectCtrlView, IAdvancedSearchVerbCtrl, IFilePickerCtrl
    {
        /// <summary>
        /// Refers to the select-values window only while its modal dialog is open; the click
        /// handler sets it to null once ShowDialog returns.
        /// </summary>
        private AdvancedSearchMultiSelectWndw _filePickerAdvancedSearchWindow;
        /// <summary>
        /// True only while IsweldaVoComboBox_GotFocus is running, so text or selection changes made
        /// by its subscribers do not also raise the text-changed and selection-changed events.
        /// </summary>
        private bool isInWeldavoComboBoxGotFocus = false;
        /// <summary>
        /// Set by SetInitialFocus when the "one of" area is hidden; IsweldaVoComboBox_Loaded then
        /// focuses the combo box and resets the flag.
        /// </summary>
        private bool setinitialFocus = false;

        public string AutomationId { get; set; }
        public string AutomationHelpText { get; set; }

        public object ViewDataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        object IFilePickerCtrl.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Reports -1, the usual "no selection" index, when the combo box does not exist; in that
        /// case the setter does nothing.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                if (this.IsweldaVoComboBox != null)
                    return this.IsweldaVoComboBox.SelectedIndex;

                return -1;
            }
            set
            {
                if (this.IsweldaVoComboBox != null)
                    this.IsweldaVoComboBox.SelectedIndex = value;
            }
        }

        public AdvancedSearchMultiSelectCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaceable factory, so callers can obtain the view through the interface instead of
        /// constructing this control directly.
        /// </summary>
        public static Func<IAdvancedSearchMultiSelectCtrlView> CreateInstance { get; set; } =
        delegate { return new AdvancedSearchMultiSelectCtrl(); };

        #region Events

        public event EventHandler<bool> ViewContainsCheckedChanged;
        public event EventHandler<string> ViewSearchTextChanged;

        public event EventHandler<bool> ViewSelectValuesButtonClicked;
        public event EventHandler MultiSelectWindowLoaded;
        public event EventHandler<IAdvancedSearchMultiSelectWndwView> SelectValuesButtonClicked;
        public event EventHandler MultiSelectWindowClosed;
        public event EventHandler<object> SearchVerbChanged;
        public event EventHandler ValueChanged;
        public event EventHandler IsweldaVoComboBoxTextChanged;
        public event EventHandler IsweldaVoComboBoxSelectionChanged;
        public event EventHandler<object> IsweldaVoComboBoxGotFocus;
        public event EventHandler MultiSelectLoaded;

        #endregion

        #region Event Handlers
        private void SelectValuesButton_Click(object sender, RoutedEventArgs e)
        {

            // Setting Owner ties the dialog to the window hosting this control, and the dialog
            // shares this control's data context.
            _filePickerAdvancedSearchWindow = new AdvancedSearchMultiSelectWndw
            {
                Owner = Window.GetWindow(this),
                ViewDataContext = this.DataContext
            };

            //Scenario: Open multiple Select Values Modal Window
            SelectValuesButtonClicked?.Invoke(sender, _filePickerAdvancedSearchWindow);

            _filePickerAdvancedSearchWindow.SearchTextChanged += FilePickerAdvancedSearchWindow_SearchTextChanged;
            _filePickerAdvancedSearchWindow.ContainsCheckChanged += FilePickerAdvancedSearchWindow_ContainsCheckChanged;
            _filePickerAdvancedSearchWindow.MultiSelectWindowLoaded +=FilePickerAdvancedSearchWindow_MultiSelectWindowLoaded;
            _filePickerAdvancedSearchWindow.MultiSelectWindowClosed +=FilePickerAdvancedSearchWindow_MultiSelectWindowClosed;
            // Blocks until the window closes; the four forwarded events fire only during this
            // call.
            _filePickerAdvancedSearchWindow.ShowDialog();

            // Raised after the dialog closes and passes DialogCanceled, so listeners can tell
            // whether to keep the user's choices.
            ViewSelectValuesButtonClicked?.Invoke(sender, _filePickerAdvancedSearchWindow.DialogCanceled);

            _filePickerAdvancedSearchWindow = null;
        }

        private void FilePickerAdvancedSearchWindow_MultiSelectWindowClosed(object sender, EventArgs e)
        {
            MultiSelectWindowClosed?.Invoke(sender, e);
        }

        private void FilePickerAdvancedSearchWindow_MultiSelectWindowLoaded(object sender, EventArgs e)
        {
            MultiSelectWindowLoaded?.Invoke(sender, e);
        }

        private void FilePickerAdvancedSearchWindow_ContainsCheckChanged(object sender, bool e)
        {
            this.ViewContainsCheckedChanged?.Invoke(sender, e);
        }

        private void FilePickerAdvancedSearchWindow_SearchTextChanged(object sender, string e)
        {
            this.ViewSearchTextChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Forwards the Id of the selected verb item, or null when the selection is not an
        /// AdvancedSearchCtrlViewModel, for example after the selection is cleared.
        /// </summary>
        private void SearchVerbSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object selctedValue = null;
            var comboBox = sender as ComboBox;

            if (comboBox == null)
                return;

            if (comboBox.SelectedItem is AdvancedSearchCtrlViewModel viewModel)
                selctedValue = viewModel.Id;

            SearchVerbChanged?.Invoke(this, selctedValue);
        }

        private void IsweldaVoComboBox_weldaVoTextChanged(object sender, RoutedEventArgs e)
        {
            if (isInWeldavoComboBoxGotFocus)
                return;

            IsweldaVoComboBoxTextChanged?.Invoke(sender, e);
        }

        private void IsweldaVoComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInWeldavoComboBoxGotFocus)
                return;

            IsweldaVoComboBoxSelectionChanged?.Invoke(sender, e);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MultiSelectLoaded?.Invoke(sender, e);
        }

        public void ClearIsweldaVoComboBoxText()
        {
            if (this.IsweldaVoComboBox != null)
            {
                IsweldaVoComboBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Clears typed text only when the drop-down is closed and nothing is selected, so free
        /// text that matches no item is not left in the box.
        /// </summary>
        private void IsweldaVoComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var isweldaVoComboBox = sender as weldaVoComboBox;

            if(isweldaVoComboBox == null || isweldaVoComboBox.weldaVoIsDropDownOpen || isweldaVoComboBox.SelectedIndex >= 0)
                return;

            isweldaVoComboBox.Text = string.Empty;
        }

        /// <summary>
        /// When IsOneOf is Hidden, focusing the combo box is deferred to its Loaded handler;
        /// otherwise the select-values button receives focus at once.
        /// </summary>
        public void SetInitialFocus()
        {
            var dataContext = (this.DataContext as IAdvancedSearchMultiSelectCtrlViewModel);
            
            if (dataContext == null) return;
            if (dataContext.IsOneOf == Visibility.Hidden)
            {
                setinitialFocus = true;
                return;
            }
            this.SelectValuesButton.Focus();
        }

        private void IsweldaVoComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (setinitialFocus)
            {
                IsweldaVoComboBox.Focus();
                setinitialFocus = false;
            }
        }
        /// <summary>
        /// OriginalSource is used because GotFocus is routed: focus landing on an inner element is
        /// not a weldaVoComboBox, so it is ignored.
        /// </summary>
        private void IsweldaVoComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var isweldaVoComboBox = e.OriginalSource as weldaVoComboBox;
           
            if (isweldaVoComboBox == null || isInWeldavoComboBoxGotFocus)
                return;
            
            isInWeldavoComboBoxGotFocus = true;

            // With no selection and a non-empty list, nothing is raised; with no selection and an
            // empty list, EventArgs.Empty is sent as the payload.
            if (isweldaVoComboBox.SelectedIndex < 0)
            {
                if (isweldaVoComboBox.Items.Count > 0)
                {
                    // The flag must be reset before this early return, or every later text and
                    // selection event would be swallowed.
                    isInWeldavoComboBoxGotFocus = false;
                    return;
                }
                IsweldaVoComboBoxGotFocus?.Invoke(sender, EventArgs.Empty);
            }
            else
            {
                // The selected item is cast to the record interface, so an item of any other type
                // throws InvalidCastException here.
                IsweldaVoComboBoxGotFocus?.Invoke(sender,
                    (IAdvancedSearchMultiSelectWndwRecordModel) isweldaVoComboBox.Items[
                        isweldaVoComboBox.SelectedIndex]);
            }

            isInWeldavoComboBoxGotFocus = false;
        }


        #endregion
    }

}
