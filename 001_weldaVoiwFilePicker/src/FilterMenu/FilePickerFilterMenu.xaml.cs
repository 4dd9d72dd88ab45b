/*
 * Code-behind for a filter drop-down menu that turns WPF input into events for an outside
 * listener, while FilterFunctions and FilePickerDataServiceBase do the checking. The filter button
 * opens its context menu on a click or the Down key and raises ToggleMenuColor(true); closing the
 * menu raises ToggleMenuColor(false) and SubMenuClosed. Source combo boxes check typed text
 * against the root item's data type before raising SearchOptionFromServer, and choosing a value
 * raises UpdateSourceFilterOptions. Text-source boxes raise TextSourceTextBoxFilter on Return or a
 * border click, then clear their text and close the menu.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using weldaVo.iwFilePicker.Common;
using lordeTo.ComboBox;
using lordeTo.TextBox;

namespace weldaVo.iwFilePicker.FilterMenu
{
    [ExcludeFromCodeCoverage]
    public partial class FilePickerFilterMenu : UserControl, IFilterPickerFilterMenuView, IFilePickerCtrl
    {
        /// <summary>
        /// Set while a date picker selection is being validated, so date changes made by that
        /// validation are not validated again.
        /// </summary>
        private bool _isValidatingDateRange;
        public event EventHandler<bool> ToggleMenuColor;
        public event EventHandler SubMenuClosed;
        public event EventHandler<FilterMenuItemViewModel> UpdateSourceFilterOptions;
        public event EventHandler<FilterMenuItemViewModel> TextSourceTextBoxFilter;
        public event EventHandler<string> SearchOptionFromServer;

        public string AutomationId { get; set; } = "";

        public string AutomationHelpText { get; set; } = "";

        #region Constructor/Destructor
        public FilePickerFilterMenu()
        {
            InitializeComponent();
        }
        #endregion
        private void MenuItem_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            this.SubMenuClosed?.Invoke(sender, e);
        }
        private void Source_Finder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only when the event source is a combo box whose selected value is a filter
            // item; any other selection change returns without raising anything or closing the
            // menu.
            if (!(e.Source is weldaVoComboBox comboBox) || !(comboBox.SelectedValue is FilterMenuItemViewModel item))
                return;

            UpdateSourceFilterOptions?.Invoke(sender, item);
            FilterButton.CloseContextMenu();
        }
        private void weldaVoComboBox_weldaVoTextChanged(object sender, RoutedEventArgs e)
        {
            if (!(e.OriginalSource is weldaVoComboBox cbox))
                return;

            ValidateComboboxSearchInput(cbox, sender);
        }

        /// <summary>
        /// The allowed data type comes from the root view model, not from the item bound to the
        /// combo box. Text that passes is sent to SearchOptionFromServer, and text that fails is
        /// cleared.
        /// </summary>
        private void ValidateComboboxSearchInput(weldaVoComboBox cbox, object sender)
        {
            if (!(cbox.DataContext is FilterMenuItemViewModel viewModel))
                return;

            FilterMenuItemViewModel rootFilterViewModel = FilterFunctions.GetRootViewModel(viewModel);
            if (FilterFunctions.ValidFilterDataType(rootFilterViewModel.FilterDataType, cbox.Text))
            {
                this.SearchOptionFromServer?.Invoke(sender, cbox.Text);
                return;
            }

            cbox.Text = null;
        }

        /// <summary>
        /// On load the combo box gets empty text, no cached source options and a closed drop-down,
        /// takes focus, and then raises SearchOptionFromServer with an empty string.
        /// </summary>
        private void Source_Finder_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is weldaVoComboBox cbox))
                return;

            if (cbox.DataContext is FilterMenuItemViewModel viewModel)
            {
                cbox.Text = string.Empty;
                viewModel.SourceFilters.Clear();
            }
            cbox.weldaVoIsDropDownOpen = false;
            cbox.Focus();
            SearchOptionFromServer?.Invoke(sender, string.Empty);
        }

        private void DatePicker_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is DatePicker datepicker)
                datepicker.SelectedDateChanged += DatePicker_SelectedDateChanged;

            FilePickerDataServiceBase.SetFiltersDateBlackOut(sender);
        }

        /// <summary>
        /// Validation may change the picker's date, which raises this handler again; the flag makes
        /// that nested call return at once.
        /// </summary>
        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isValidatingDateRange)
                return;
            _isValidatingDateRange = true;
            FilePickerDataServiceBase.ValidateFiltersDatePickerSelection(sender, e);
            _isValidatingDateRange = false;
        }

        /// <summary>
        /// Only Return submits, and only when the bound item has search text; after that the text
        /// is cleared and the menu is closed.
        /// </summary>
        private void TextSourceTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            // The hard cast throws if this handler is attached to anything other than an
            // weldaVoTextBox.
            FilterMenuItemViewModel viewModel = ((FrameworkElement)(weldaVoTextBox)sender).DataContext as FilterMenuItemViewModel;
            if (viewModel != null && !string.IsNullOrEmpty(viewModel.TextSourceSearchText))
            {
                TextSourceTextBoxFilter?.Invoke(sender, viewModel);
                viewModel.TextSourceSearchText = string.Empty;
                FilterButton.CloseContextMenu();
            }
        }

        /// <summary>
        /// Same submit path as pressing Return in the text box, started by clicking the border
        /// instead.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FilterMenuItemViewModel viewModel = ((Border)sender).DataContext as FilterMenuItemViewModel;
            if (viewModel != null && !string.IsNullOrEmpty(viewModel.TextSourceSearchText))
            {
                TextSourceTextBoxFilter?.Invoke(sender, viewModel);
                viewModel.TextSourceSearchText = string.Empty;
                FilterButton.CloseContextMenu();
            }
        }

        /// <summary>
        /// Writes back the text returned by ValidateTextSourceSearchText, so the box holds the
        /// checked form of what was typed.
        /// </summary>
        private void TextSourceSearchTextBox_weldaVoTextBoxTextChanged(object sender, RoutedEventArgs e)
        {
            if (!(sender is weldaVoTextBox textBox))
                return;

            textBox.Text = FilterFunctions.ValidateTextSourceSearchText(textBox);
        }

        /// <summary>
        /// A Right arrow while a button has focus is dropped without calling base handling.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Right && Keyboard.FocusedElement is Button)
                return;

            base.OnKeyDown(e);
        }

        private void OnFilterButtonClick(object sender, RoutedEventArgs e)
        {
            OpenFilterMenu(sender);
        }

        private void OnFilterButtonPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Down)
                return;

            OpenFilterMenu(sender);
        }

        /// <summary>
        /// ToggleMenuColor is raised with true before the menu opens below the button;
        /// OnFilterContextMenuClosed raises it with false.
        /// </summary>
        private void OpenFilterMenu(object sender)
        {
            if (!(sender is Button button))
                return;

            ToggleMenuColor?.Invoke(sender, true);

            button.OpenContextMenu(PlacementMode.Bottom);
        }

        /// <summary>
        /// Marking the right-button release as handled keeps the button's context menu from opening
        /// on right-click, so it opens only through OpenFilterMenu.
        /// </summary>
        private void FilterButton_OnPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void OnFilterContextMenuClosed(object sender, RoutedEventArgs e)
        {
            ToggleMenuColor?.Invoke(sender, false);
            SubMenuClosed?.Invoke(sender, e);
        }

        object IFilePickerCtrl.DataContext
        {
            get => this.DataContext;
            set => this.DataContext = value;
        }
    }
}
