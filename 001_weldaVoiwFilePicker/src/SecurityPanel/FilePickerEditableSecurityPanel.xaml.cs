/*
 * A WPF user control for editing a security list that does no lookup or list editing itself: it
 * raises LookUp, AddUserGroup, RemoveUserGroup and ViewGroupMembers, and subscribers do the work.
 * The author and WeldaVo combo boxes raise LookUp when their text changes or they gain focus. Each
 * shows a loading message until the subscriber completes the event args' CompletionSource, then
 * switches to a no-records message. The loadingControl and gotFocusInProgress flags stop author
 * lookups during the initial load and while a focus-triggered lookup is running. A preview key
 * handler moves focus between the combo box, the list box's current item, and the PartComboBox
 * inside that item's template.
 */
using weldaVo.iwFilePicker.Common;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using weldaVo.Common.Properties;
using lordeTo.ComboBox;

namespace weldaVo.iwFilePicker.SecurityPanel
{
    /// <summary>
    /// Interaction logic for FilePickerEditableSecurityPanel.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class FilePickerEditableSecurityPanel : UserControl, IFilePickerEditableSecurityView
    {
        public bool DisplayUnableToAccessView { get; set; }
        public string AutomationId { get; set; } = "";
        public string AutomationHelpText { get; set; } = "";

        /// <summary>
        /// True only while AuthorComboBox_GotFocus awaits its lookup, so text changes made during
        /// that lookup do not start a second author lookup.
        /// </summary>
        private bool gotFocusInProgress;
        /// <summary>
        /// Stays true from construction until Loaded fires, so author text changes raised while the
        /// XAML is initializing are ignored.
        /// </summary>
        private bool loadingControl = true;

        /// <summary>
        /// Raised with the combo box as sender; the panel stays in its loading state until a
        /// subscriber completes the args' CompletionSource.
        /// </summary>
        public event EventHandler<LookupEventArgs> LookUp;
        public event EventHandler<object> RemoveUserGroup;
        public event EventHandler<object[]> AddUserGroup;
        public event EventHandler<object> ViewGroupMembers;

        object IFilePickerCtrl.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        public FilePickerEditableSecurityPanel()
        {
            InitializeComponent();
            // Loaded clears loadingControl.
            this.Loaded += OnLoaded;
            this.PreviewKeyDown += OnFilePickerEditableSecurityPanelPreviewKeyDown;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            loadingControl = false;
        }

        private void PartButton_OnClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // The clicked button's Tag identifies the entry to remove; if the sender is not a
            // Button, null is passed.
            RemoveUserGroup?.Invoke(sender, button?.Tag);
        }

        private async void OnAuthorComboBoxweldaVoTextChanged(object sender, RoutedEventArgs e)
        {
            if (gotFocusInProgress || loadingControl)
            {
                return;
            }
            
            await PerformAuthorLookUp();
        }

        private async Task PerformAuthorLookUp(bool gotFocus = false)
        {
            // The loading label is replaced only after the completion task finishes; if that task
            // faults, the await throws and the loading label stays.
            AuthorComboBox.weldaVoNoRecordsMessage = LocalizableResources.COMMON_LOADING_LABEL;
            // IsGotFocus lets the subscriber tell a focus-triggered lookup from one triggered by
            // typing; the current selection is passed along.
            LookupEventArgs e = new LookupEventArgs(AuthorComboBox.Text) { IsGotFocus = gotFocus, SelectedItem = AuthorComboBox.SelectedItem };
            LookUp?.Invoke(AuthorComboBox, e);
            await e.CompletionSource.Task;
            AuthorComboBox.weldaVoNoRecordsMessage = LocalizableResources.COMMON_NO_RECORDS_FOUND_LABEL;
        }

        /// <summary>
        /// Unlike the author handler, this one has no loading or focus guard.
        /// </summary>
        private async void OnweldaVoComboBoxweldaVoTextChanged(object sender, RoutedEventArgs e)
        {
            await PerformUserLookUp();
        }

        private async Task PerformUserLookUp()
        {
            WeldaVoComboBox.weldaVoNoRecordsMessage = LocalizableResources.COMMON_LOADING_LABEL;
            var eventArgs = new LookupEventArgs(WeldaVoComboBox.Text);
            LookUp?.Invoke(WeldaVoComboBox, eventArgs);
            await eventArgs.CompletionSource.Task;
            WeldaVoComboBox.weldaVoNoRecordsMessage = LocalizableResources.COMMON_NO_RECORDS_FOUND_LABEL;
        }

        private void WeldaVoComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection raises AddUserGroup with an empty array, not null.
            object[] groupsToAdd = WeldaVoComboBox.SelectedItem != null ? new[] { WeldaVoComboBox.SelectedItem } : Array.Empty<object>();
            AddUserGroup?.Invoke(sender, groupsToAdd);
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // This is a direct cast, so a sender that is not a Hyperlink throws
            // InvalidCastException.
            ViewGroupMembers?.Invoke(sender, ((Hyperlink)sender).Tag);
        }

        private async void AuthorComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles up from child elements, so only focus that originates on the combo
            // box itself starts a lookup.
            if (!(e.OriginalSource is weldaVoComboBox))
            {
                return;
            }

            gotFocusInProgress = true;
            await PerformAuthorLookUp(true);
            gotFocusInProgress = false;
        }

        private void OnFilePickerEditableSecurityPanelPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            var key = e.Key;
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey; this
            // makes Alt+arrow behave like a plain arrow.
            if (key == Key.System)
            {
                key = e.SystemKey;
            }

            switch (key)
            {
                case Key.Left: // If inside the ICC, focus on left, listboxItem
                    if (e.OriginalSource is weldaVoComboBox)
                    {
                        // ContainerFromItem returns null when there is no current item or its
                        // container has not been generated; the key then falls through unhandled.
                        var listBoxItem = UsersSecurityListBox.ItemContainerGenerator.ContainerFromItem(UsersSecurityListBox.Items.CurrentItem) as ListBoxItem;
                        if (listBoxItem != null)
                        {
                            listBoxItem.Focus();
                            return;
                        }
                    }
                    break;
                case Key.Return:
                    // Return pressed on a combo box item moves focus to the PartComboBox of the
                    // list box's current item; the event is not marked handled.
                    if (e.OriginalSource is weldaVoComboBoxItem)
                    {
                        var listBoxItem = UsersSecurityListBox.ItemContainerGenerator.ContainerFromItem(UsersSecurityListBox.Items.CurrentItem) as ListBoxItem;
                        if (listBoxItem != null)
                        {
                            var comboBox = GetComboBoxFromListBoxItem(listBoxItem);
                            comboBox?.Focus();
                        }
                    }
                    break;
                case Key.Right: // if someone focused out on iMCC, comes again, move to iMCC
                    if (e.OriginalSource is ListBoxItem item)
                    {
                        var comboBox = GetComboBoxFromListBoxItem(item);
                        if (comboBox != null)
                        {
                            comboBox.Focus();
                            // Marked handled so the list box does not also act on the Right arrow.
                            e.Handled = true;
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Searches only the item's direct visual children for a Border whose ContentPresenter uses
        /// a DataTemplate containing an element named PartComboBox. Returns null if the template is
        /// not applied yet or no element matches.
        /// </summary>
        private static weldaVoComboBox GetComboBoxFromListBoxItem(ListBoxItem listBoxItem)
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(listBoxItem); i++)
            {
                var border = VisualTreeHelper.GetChild(listBoxItem, i) as Border;
                if (border != null)
                {
                    if (border.Child is ContentPresenter contentPresenter)
                    {
                        var dataTemplate = contentPresenter.ContentTemplate;
                        if (dataTemplate != null)
                        {
                            var comboBox = dataTemplate.FindName("PartComboBox", contentPresenter) as weldaVoComboBox;
                            if (comboBox != null)
                            {
                                return comboBox;
                            }
                        }
                    }
                }
            }
            return null;
        }

        private async void WeldaVoComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Requires both that the combo box itself holds focus and that it is the original
            // source, so focus moving between its inner parts does not trigger a lookup.
            if (WeldaVoComboBox.IsFocused && e.OriginalSource is weldaVoComboBox)
            {
                await PerformUserLookUp();
            }
        }
    }
}
