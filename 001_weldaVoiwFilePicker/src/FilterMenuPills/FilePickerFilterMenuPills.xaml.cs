/*
 * Code-behind for a WPF control that shows filter pills with drop-down menus and turns the UI
 * events inside it into its own public events, which an owner handles to update filters or search.
 * These UI events are menu closes, pill close buttons, combo box selection and typing, date picker
 * changes, and Enter or click on a text source box. The date pickers and the menu-close handler
 * share state: DatePicker_SelectedDateChanged marks the root "Date Range" view model as changed,
 * and MenuItem_SubmenuClosed swallows a date range close until that mark is set, then clears it.
 * Keyboard handling first moves focus between pill buttons through the items collection's current
 * position, then passes every key to HandlePreviewKeyDownEvent for Space, Tab and Delete.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using weldaVo.iwFilePicker.FilterMenu;
using lordeTo;
using weldaVo.Utilities;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.FilterMenuPills
{
    [ExcludeFromCodeCoverage]
    public partial class FilePickerFilterMenuPills : UserControl, IFilePickerFilterMenuPills, IFilePickerCtrl
    {
        #region CONSTANTS AND ENUMERATIONS
        /// <summary>
        /// Set while a date picker selection is validated, so any nested SelectedDateChanged raised
        /// during validation returns at once instead of validating again.
        /// </summary>
        private bool _isValidatingDateRange;
        #endregion

        #region PUBLIC PROPERTIES/VARIABLES

        public string AutomationId { get; set; } = "";
        public string AutomationHelpText { get; set; } = "";
        public FilePickerFilterMenuPills()
        {
            InitializeComponent();
        }

        public event EventHandler SubMenuItemClosed;
        public event EventHandler<FilterMenuPillsViewModel> PillTabItemOnClose;
        public event EventHandler<bool> ToggleMenuColor;
        public event EventHandler<string> SearchOptionFromServerViaPills;
        public event EventHandler<FilterMenuItemViewModel> UpdateSourceFilterOptionsViaPills;

        /// <summary>
        /// Exposes the inner menu control, named in XAML, through the menu view interface.
        /// </summary>
        public IFilterPickerFilterMenuView FilterPickerFilterMenuView => FilterMenuMenuControl;

        /// <summary>
        /// Explicit interface member that forwards to the control's own
        /// FrameworkElement.DataContext.
        /// </summary>
        object IFilePickerCtrl.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }
        #endregion

        #region PUBLIC METHODS
        public void HideFilters(bool hide)
        {
            // Collapsed rather than Hidden, so the hidden control also gives up its layout space.
            Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion

        #region EVENT HANDLERS

        /// <summary>
        /// Example: the user opens the Date Range submenu and closes it without picking a date, so
        /// ValueChanged is false and nothing is raised. If a date was picked, SelectedDateChanged
        /// has set ValueChanged to true, so the close goes through.
        /// </summary>
        private void MenuItem_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            // for date range menu item, it is a misfiring when none of its child options get chosen
            // ignore this misfiring
            if (IsDateRangeMenuItem(sender) && !GetDateRangeMenuItemViewModel(sender).ValueChanged)
            {
                e.Handled = true;
                return;
            }

            if (IsDateRangeMenuItem(sender))
            {
                // Reset so that the next open and close of the date range menu again needs a new
                // date choice before it is reported.
                GetDateRangeMenuItemViewModel(sender).ValueChanged = false;
            }

            SubMenuItemClosed?.Invoke(sender, e);
        }

        private void CloseOptionalFilter_Click(object sender, RoutedEventArgs e)
        {
            // Reads OriginalSource, the button inside the pill, because its DataContext is the
            // pill's view model; sender is only the element the handler is attached to.
            if ((e.OriginalSource as Button)?.DataContext is FilterMenuPillsViewModel viewModel)
            {
                PillTabItemOnClose?.Invoke(sender, viewModel);
            }
        }

        private void Source_Finder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is raised when the selected value is null or not a menu item view model,
            // such as after the selection is cleared.
            if ((e.Source as lordeTo.ComboBox.weldaVoComboBox)?.SelectedValue is FilterMenuItemViewModel viewModel)
            {
                UpdateSourceFilterOptionsViaPills?.Invoke(sender, viewModel);
            }
        }

        private void weldaVoComboBox_weldaVoTextChanged(object sender, RoutedEventArgs e)
        {
            // Empty text raises nothing, so clearing the box starts no search; any single
            // character does.
            if (e.OriginalSource is lordeTo.ComboBox.weldaVoComboBox comboBox
                && !string.IsNullOrEmpty(comboBox.Text) && comboBox.Text.Length >= 1)
            {
                SearchOptionFromServerViaPills?.Invoke(sender, comboBox.Text);
            }
        }

        private void Source_Finder_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is lordeTo.ComboBox.weldaVoComboBox box)
            {
                // On load the combo box takes focus, and the owner gets an empty search term, the
                // only place this control sends an empty string.
                box.Focus();
                SearchOptionFromServerViaPills?.Invoke(sender, string.Empty);
            }
        }

        private void DatePicker_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is DatePicker picker)
            {
                // The validating handler is attached here, at load time, rather than in XAML.
                picker.SelectedDateChanged += DatePicker_SelectedDateChanged;
            }

            // The data service receives the picker itself to set its blacked-out dates.
            FilePickerDataServiceBase.SetFiltersDateBlackOut(sender);
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isValidatingDateRange) return;
            _isValidatingDateRange = true;

            // The picker's data context is read before validation, and only its revert flag and
            // root view model are used afterwards.
            var datepicker = FilePickerDataServiceBase.GetDatePickerDataContextObject(sender);
            FilePickerDataServiceBase.ValidateFiltersDatePickerSelection(sender, e);
            // Only a date that was added, and not a revert done by validation, counts as a user
            // change to the date range.
            if (e.AddedItems.Count > 0 && datepicker != null && datepicker.DatePickerRevert == false)
            {
                var rootViewModel = datepicker.RootFilterViewModel;
                if (rootViewModel?.FilterId != null && rootViewModel.FilterId.ToString() == "Date Range" && rootViewModel.ValueChanged == false)
                {
                    rootViewModel.ValueChanged = true;
                }
            }

            // The flag is not cleared if validation throws, so later date changes would be
            // ignored.
            _isValidatingDateRange = false;
        }

        private void TextSourceTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Enter key on this text box applies the extra search text.
            if (!(sender is lordeTo.TextBox.weldaVoTextBox textbox) || e.Key != Key.Return) return;

            if (textbox.DataContext is FilterMenuItemViewModel viewModel && !string.IsNullOrEmpty(viewModel.TextSourceSearchText))
            {
                UpdateSourceFilterOptionsViaPills?.Invoke(sender, viewModel);
                // clean up additional search text if user press enter key
                viewModel.TextSourceSearchText = string.Empty;
            }
        }

        /// <summary>
        /// A mouse press on the border has the same effect as Enter in the text source box.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Border border)) return;

            if (border.DataContext is FilterMenuItemViewModel viewModel && !string.IsNullOrEmpty(viewModel.TextSourceSearchText))
            {
                UpdateSourceFilterOptionsViaPills?.Invoke(sender, viewModel);
                viewModel.TextSourceSearchText = string.Empty;
            }
        }

        private static FilterMenuItemViewModel GetDateRangeMenuItemViewModel(object sender)
        {
            return (sender as MenuItem)?.DataContext as FilterMenuItemViewModel;
        }

        private static bool IsDateRangeMenuItem(object sender)
        {
            // False when the sender is not a MenuItem, or its DataContext or FilterId is null.
            return GetDateRangeMenuItemViewModel(sender)?.FilterId?.ToString() == "Date Range";
        }

        private void TextSourceSearchTextBox_Pills_weldaVoTextBoxTextChanged(object sender, RoutedEventArgs e)
        {
            if (!(sender is lordeTo.TextBox.weldaVoTextBox weldaVoTextBox)) return;

            try
            {
                // The box text is replaced by the validated text; if validation throws, the
                // message is only logged at debug level and the text stays as typed.
                weldaVoTextBox.Text = FilterFunctions.ValidateTextSourceSearchText(weldaVoTextBox);
            }
            catch (Exception exception)
            {
                Log.Debug(exception.Message);
            }
        }

        private void FilterMenuPills_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                if (e.Key == Key.Right)
                {
                    // Right on a nested item that has children opens its submenu; items whose
                    // parent is the top Menu are left to default handling.
                    if (e.OriginalSource is MenuItem menuItem && menuItem.HasItems
                        && !(menuItem.Parent is Menu))
                    {
                        e.Handled = true;
                        menuItem.IsSubmenuOpen = true;
                        return;
                    }
                }

                switch (e.Key)
                {
                    case Key.Left:
                        if (e.OriginalSource is Button)
                        {
                            PillsweldaVoNoContentTabContainer.Items.MoveCurrentToPrevious();
                            FocusPillsButton(GetPillsweldaVoNoContentTabContainerCurrentItem(), e);
                        }
                        break;

                    case Key.Right:
                        if (e.OriginalSource is Button)
                        {
                            var pillsButton = GetPillsweldaVoNoContentTabContainerCurrentItem();
                            // The first Right press from outside the current pill only focuses it;
                            // later presses advance to the next pill.
                            if (pillsButton != null && !pillsButton.IsKeyboardFocused)
                            {
                                FocusPillsButton(pillsButton, e);
                                break;
                            }

                            // Bounds check: on the last pill, Right stays put instead of moving
                            // past the end.
                            if (PillsweldaVoNoContentTabContainer.Items.CurrentPosition < PillsweldaVoNoContentTabContainer.Items.Count - 1)
                            {
                                PillsweldaVoNoContentTabContainer.Items.MoveCurrentToNext();
                                FocusPillsButton(GetPillsweldaVoNoContentTabContainerCurrentItem(), e);
                            }
                        }
                        break;
                }
            }

            // Every key, arrows included, goes on to the Space, Tab and Delete handling.
            HandlePreviewKeyDownEvent(sender, e);
        }

        private Button GetPillsweldaVoNoContentTabContainerCurrentItem()
        {
            // Finds the button named FilterPillsButton inside the container generated for the
            // current pill.
            return PillsweldaVoNoContentTabContainer.GetContainerForItem(PillsweldaVoNoContentTabContainer.Items.CurrentItem).FindVisualChild<Button>("FilterPillsButton");
        }

        private void HandlePreviewKeyDownEvent(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Space:
                    HandleOpenMenuCommand(e);
                    break;
                case Key.Tab:
                    // Unmodified Tab from FilterButton jumps focus to the element after the
                    // current pill button; Shift+Tab and other modifiers keep default behaviour.
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        if ((e.OriginalSource as Button)?.Name == "FilterButton")
                        {
                            var pillsButton = GetPillsweldaVoNoContentTabContainerCurrentItem();
                            if (pillsButton != null)
                            {
                                pillsButton.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                e.Handled = true;
                            }
                        }
                    }

                    break;
                case Key.Delete:
                    // Delete closes the current pill only when it is an optional filter.
                    if (PillsweldaVoNoContentTabContainer.Items.CurrentItem is FilterMenuPillsViewModel viewModel
                        && viewModel.IsOptionalFilterType)
                    {
                        PillTabItemOnClose?.Invoke(sender, viewModel);
                    }
                    break;
            }
        }
        /// <summary>
        /// Space runs the focused menu item's command, but only when the item has a
        /// FilterMenuItemViewModel and a command parameter; text boxes keep Space for typing.
        /// </summary>
        private static void HandleOpenMenuCommand(KeyEventArgs e)
        {
            // text box is allowed to input space key
            if (e.OriginalSource is TextBox)
            {
                return;
            }
            // Open senario
            if (!(e.OriginalSource is MenuItem menuitem)
                || !(menuitem.DataContext is FilterMenuItemViewModel viewModel)
                || menuitem.CommandParameter == null)
            {
                return;
            }

            // single selecte scenario
            if (viewModel.IsSingleSelect && !menuitem.HasItems)
            {
                // A single-select leaf item clears keyboard focus and marks the key handled before
                // its command runs.
                Keyboard.ClearFocus();
                e.Handled = true;
            }

            viewModel.ExecuteCommand();
            if (menuitem.HasItems)
            {
                // Items with children open their submenu after the command runs.
                menuitem.IsSubmenuOpen = true;
            }
        }


        private void FocusPillsButton(Button pillsButton, KeyEventArgs e)
        {
            if (pillsButton == null) return;
            pillsButton.BringIntoView();
            Keyboard.Focus(pillsButton);
            e.Handled = true;
            // The base preview handler still runs with the event already marked handled.
            base.OnPreviewKeyDown(e);
        }

        private void OnFilterPillsButtonClick(object sender, RoutedEventArgs e)
        {
            OpenFilterPillsMenu(sender);
        }

        private void OnFilterPillsButtonPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Down)
            {
                return;
            }
            OpenFilterPillsMenu(sender);
        }

        private void OpenFilterPillsMenu(object sender)
        {
            if (sender is Button button)
            {
                // ToggleMenuColor is raised with true on open, and OnFilterPillsContextMenuClosed
                // raises it with false.
                ToggleMenuColor?.Invoke(sender, true);
                button.OpenContextMenu(System.Windows.Controls.Primitives.PlacementMode.Bottom);
            }
        }

        private void OnFilterPillsPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            //To prevent ContextMenu Popup upon right clikcing on button
            e.Handled = true;
        }

        private void OnFilterPillsContextMenuClosed(object sender, RoutedEventArgs e)
        {
            ToggleMenuColor?.Invoke(sender, false);
            // Closing the context menu also raises SubMenuItemClosed, with the context menu as
            // sender and without the date range check.
            SubMenuItemClosed?.Invoke(sender, e);
        }
        #endregion
    }
}
