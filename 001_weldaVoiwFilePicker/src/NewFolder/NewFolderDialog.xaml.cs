/*
 * A plain WPF dialog implementing the same view and control interfaces as the WebView2 window, so
 * a CreateInstance factory can supply either. It focuses the folder name box once loaded and
 * returns true from ShowDialog when Create is clicked; LoadModal has no body here.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.NewFolder
{
    [ExcludeFromCodeCoverage]
    public partial class NewFolderDialog : Window, IFilePickerNewFolderView, IFilePickerCtrl
    {
        public static Func<IFilePickerNewFolderView> CreateInstance { get; set; } = () => new NewFolderDialog();
        object IFilePickerCtrl.DataContext { get => this.DataContext; set => this.DataContext = value; }

        public string AutomationId { get; set; } = "";
        public string AutomationHelpText { get; set; } = "";

        public event EventHandler NotifyPresenter;

        public event EventHandler<string> NotifyGrid;

        public event EventHandler DisplayErrorMessage;

        public NewFolderDialog()
        {
            InitializeComponent();
        }

        public void LoadModal(FilePickerNewFolderViewModel newFolderViewModel)
        {
        }

        public bool? ShowDialog(object owner)
        {
            switch (owner)
            {
                case Window ownerWindow:
                    Owner = ownerWindow;
                    break;

                // A Control owner is mapped to the window that contains it; other owner types
                // leave Owner unchanged.
                case Control ownerControl:
                    Owner = Window.GetWindow(ownerControl);
                    break;
            }

            return base.ShowDialog();
        }

        private void CreateButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes ShowDialog return true; a window closed any other way
            // returns false.
            DialogResult = true;
            Close();
        }

        private void NewFolderDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            FolderNameText.Focus();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Owner = null;
        }
    }
}
