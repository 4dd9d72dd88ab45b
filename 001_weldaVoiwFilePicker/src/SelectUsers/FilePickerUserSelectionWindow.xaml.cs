/*
 * A modal WPF window for picking users. Search-box text changes and the Clear button are forwarded
 * as events, Space toggles the selection of the UserItem under the focused list item, and OK ends
 * the dialog with a true result. ShowDialog(owner) sets Owner from the Window it is given, or from
 * the window hosting a given Control, before showing. OnClosed clears Owner again.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace weldaVo.iwFilePicker.SelectUsers
{
    /// <summary>
    /// Interaction logic for FilePickerUserSelectWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class FilePickerUserSelectionWindow : Window, IFilePickerUserSelectionView
    {
        /// <summary>
        /// Static and settable: every caller shares whichever factory was assigned last; by default
        /// it creates a new window.
        /// </summary>
        public static Func<IFilePickerUserSelectionView> CreateInstance { get; set; } = () => new FilePickerUserSelectionWindow();

        public string AutomationId { get; set; } = "";
        public string AutomationHelpText { get; set; } = "";

        public event EventHandler<string> TextChanged;
        public event EventHandler Clear;

        /// <summary>
        /// Forwards the interface's Loaded event to the Window's own Loaded event.
        /// </summary>
        event RoutedEventHandler IFilePickerUserSelectionView.Loaded
        {
            add => Loaded += value;
            remove => Loaded -= value;
        }

        object IFilePickerCtrl.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        public FilePickerUserSelectionWindow()
        {
            InitializeComponent();
            PreviewKeyDown += Window_PreviewKeyDown;
        }

        public bool? ShowDialog(object owner)
        {
            if (owner is Window win)
            {
                this.Owner = win;
            }
            else if (owner is Control control)
            {
                // Window.GetWindow returns null if the control is not hosted in a window; in that
                // case, or if owner is neither type, the dialog shows without an owner.
                this.Owner = Window.GetWindow(control);
            }

            return ShowDialog();
        }

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Casts OriginalSource rather than sender, so the event must originate from a TextBox;
            // only its Text is forwarded.
            var textBox = (TextBox)e.OriginalSource;
            this.TextChanged?.Invoke(sender, textBox.Text);
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes ShowDialog return true.
            this.DialogResult = true;
            this.Close();
        }

        private void ButtonClear_OnClick(object sender, RoutedEventArgs e)
        {
            this.Clear?.Invoke(sender, e);
            // After subscribers have cleared the list, focus returns to the search box.
            WatermarkTextBox.Focus();
        }

        private static void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            var key = e.Key;
            if (key == Key.System)
            {
                key = e.SystemKey;
            }

            if (key == Key.Space)
            {
                // Flips IsSelected on the UserItem bound to the focused list item; the key event
                // is not marked handled.
                if (e.OriginalSource is ListBoxItem selection && selection.DataContext is UserItem file)
                {
                    file.IsSelected = !file.IsSelected;
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Clearing Owner after closing drops this window's reference to the owner window.
            this.Owner = null;
        }
    }
}
