using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.AdvancedSearch
{
    [ExcludeFromCodeCoverage]
    public partial class FilePickerAdvancedSearchWindow : IFilePickerAdvancedSearchView
    {
        /// <summary>
        /// Private Constructor
        /// </summary>
        private FilePickerAdvancedSearchWindow()
        {
            // Private so that instances come only through CreateInstance, which tests can replace.
            InitializeComponent();
        }

        /// <summary>
        ///     Definition of CreateInstance (a Func delegate) points to the default function for creation of IFilePickerAdvancedSearchView instances
        ///     If UnitTests need modified behavior then we can over-ride CreateInstance
        /// </summary>
        public static Func<IFilePickerAdvancedSearchView> CreateInstance { get; set; } =
            () => new FilePickerAdvancedSearchWindow();


        #region automation properties
        public String AutomationId { get; set; }
        public String AutomationHelpText { get; set; }
        #endregion

        /// <inheritdoc />

        public object ParentWindow
        {
            get => Owner;
            // A value that is not a Window sets Owner to null.
            set => Owner = value as Window;
        }

        /// <inheritdoc />
        public IFilePickerSearchTabBarView SearchTaleBar => PartSearchTabBar;
        /// <inheritdoc />
        public IAdvancedSearchCtrl AdvancedSearchAddCtrl => Part_AddControl;
        /// <inheritdoc />   
        public event EventHandler WindowLoaded;

        /// <inheritdoc />   
        public event EventHandler ClearValuesClicked;

        /// <inheritdoc />   
        public event EventHandler ResetClicked;

        /// <inheritdoc />   
        public event EventHandler SearchClicked;

        /// <inheritdoc />   
        public event EventHandler SearchTabBarSelectionChanged;

        /// <inheritdoc />   
        public event EventHandler ControlParentLoaded;

        /// <inheritdoc />   
        public void Add(IAdvancedSearchCtrl ctrl)
        {
            // The cast throws if ctrl is not a WPF Control, so every view added here must derive
            // from Control.
            var element = (Control)ctrl;
            ControlParent.Children.Add(element);
        }

        /// <inheritdoc />   
        public void InsertAfter(IAdvancedSearchCtrl newCtrl, IAdvancedSearchCtrl refCtrl)
        {
            // A missing control on either side is ignored, not reported.
            if (newCtrl == null || refCtrl == null)
                return;

            var refCtrlIndex = ControlParent.Children.IndexOf((Control)refCtrl);
            // If refCtrl is not a child of ControlParent, nothing is inserted.
            if (refCtrlIndex == -1)
                return;

            ControlParent.Children.Insert(refCtrlIndex + 1, (Control)newCtrl);
        }

        /// <inheritdoc />   
        public void InsertAt(int index, IAdvancedSearchCtrl newCtrl)
        {
            if (newCtrl == null)
                return;

            // -1 means append at the end; any other index must lie between 0 and the child count,
            // or Insert throws.
            if (index == -1)
            {
                Add(newCtrl);
                return;
            }
            ControlParent.Children.Insert(index, (Control)newCtrl);
        }
        /// <inheritdoc />   
        public void Remove(IAdvancedSearchCtrl ctrl)
        {
            // Removing null, or a control that is not a child, leaves the children unchanged.
            if (ctrl == null)
                return;
            ControlParent.Children.Remove((Control)ctrl);
        }
        /// <inheritdoc />   
        public void RemoveAll()
        {
            ControlParent.Children.Clear();
        }

        /// <summary>
        ///     Raise the ClearValuesClicked event
        /// </summary>
        /// <param name="sender">    sender </param>
        /// <param name="e">         RoutedEventArgs </param>
        private void ClearValuesButton_Click(object sender, RoutedEventArgs e)
        {
            ClearValuesClicked?.Invoke(sender, e);
        }

        /// <summary>
        ///     Raise the ResetClicked event
        /// </summary>
        /// <param name="sender">    sender </param>
        /// <param name="e">         RoutedEventArgs </param>
        private void ResetFormButton_Click(object sender,
            RoutedEventArgs e)
        {
            ResetClicked?.Invoke(sender,
                e);
        }


        /// <summary>
        ///     Raise the SearchClicked event
        /// </summary>
        /// <param name="sender">    sender </param>
        /// <param name="e">         RoutedEventArgs </param>
        private void SearchButton_Click(object sender,
            RoutedEventArgs e)
        {
            // Subscribers run while the window is still open and can read the form; the dialog
            // closes with true only after they return.
            SearchClicked?.Invoke(sender,
                e);
            CloseDialog(true);
        }


        /// <summary>
        ///     Raise the SearchTabBarSelectionChanged event
        /// </summary>
        /// <param name="sender">    sender </param>
        /// <param name="e">         EventArgs </param>
        private void PartSearchTabBar_UserControlSearchTabSelectionChanged(object sender, EventArgs e)
        {
            SearchTabBarSelectionChanged?.Invoke(sender, e);
        }

        /// <summary>
        ///     Raise the WindowLoaded event
        /// </summary>
        /// <param name="sender">    sender </param>
        /// <param name="e">         EventArgs </param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // WindowLoaded handlers run first so they can set DataContext; SelectStoredLanguages
            // does nothing unless DataContext is an AdvancedSearchViewModel.
            WindowLoaded?.Invoke(sender, e);
            SelectStoredLanguages();
        }

        /// <summary>
        ///     Close the Dialog with DialogResult as false
        /// </summary>
        /// <param name="sender">    sender </param>
        /// <param name="e">         EventArgs </param>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(false);
        }

        /// <summary>
        ///     Selection has changed in the lanuage code box, recalculate selection counter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LanguageListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as AdvancedSearchViewModel;
            if (viewModel == null)
                return;

            // Cleared before counting so an earlier selection never survives a change.
            viewModel.SelectedLanguages = new string[] { };
            if (LanguageSelectionDropDown.SelectedItems == null)
            {
                // With no selection collection, an empty language list is stored and the counter
                // shows 0.
                FilePickerDataServiceBase.WriteAdvancedSearchSearchLanguages(viewModel.SelectedLanguages);
                viewModel.LanguageSelectionCount = 0;
                return;
            }
            viewModel.LanguageSelectionCount = LanguageSelectionDropDown.SelectedItems.Count;

            // Values are joined and split on commas, so selecting "en" and "de" gives "en,de" and
            // then { "en", "de" }.
            var tempLanguages = string.Empty;
            // Every selected item must be a LanguageModel, or the cast in the loop throws.
            foreach (LanguageModel item in LanguageSelectionDropDown.SelectedItems)
            {
                if (string.IsNullOrEmpty(tempLanguages))
                    tempLanguages = item.Value;
                else
                    tempLanguages += "," + item.Value;
            }

            viewModel.SelectedLanguages = string.IsNullOrEmpty(tempLanguages) ? new string[] { } : tempLanguages.Split(',');
            // Stored on every selection change, which is how the choice is kept for the next
            // session.
            FilePickerDataServiceBase.WriteAdvancedSearchSearchLanguages(viewModel.SelectedLanguages);
        }

        /// <summary>
        ///     This is only called once, to select the languages the user still has sellected, from last time they opened the
        ///     Advanced Search window
        /// </summary>
        private void SelectStoredLanguages()
        {
            var viewModel = DataContext as AdvancedSearchViewModel;
            if (viewModel == null || LanguageSelectionDropDown == null)
                return;

            // Adds the stored languages to the current selection; nothing is removed first.
            var selectedLaguages = viewModel.GetStoredSelectedLanguages();
            foreach (var item in selectedLaguages)
            {
                LanguageSelectionDropDown.SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// Focuses only the first visible IAdvancedSearchCtrl among the children, preferring its
        /// MultiSelectCtrlPresenter when it has one; hidden controls and other child types are
        /// skipped.
        /// </summary>
        public void SetInitialFocus()
        {
            if (ControlParent == null || ControlParent.Children.Count == 0)
                return;

            var controls = ControlParent.Children;
            foreach (var ctrl in controls)
            {
                if (!(ctrl is IAdvancedSearchCtrl searchCtrl))
                    continue;

                if (!(ctrl is UIElement element) || !element.IsVisible)
                    continue;
                if (searchCtrl.MultiSelectCtrlPresenter != null)
                {
                    searchCtrl.MultiSelectCtrlPresenter.SetInitialFocus();
                    break;
                }

                searchCtrl.SetInitialFocus();
                break;
            }
        }

        private void ControlParent_Loaded(object sender, RoutedEventArgs e)
        {
            ControlParentLoaded?.Invoke(sender, e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Lets the drop-down's automation peer refresh its cached state before the window goes
            // away.
            var automationPeer = UIElementAutomationPeer.FromElement(LanguageSelectionDropDown);
            automationPeer?.InvalidatePeer();
            // Clears Owner so the closed window no longer refers to the parent window.
            Owner = null;
            base.OnClosed(e);
        }

        private void OnLanguageSelectionweldaVoDropDownButtonClicked(object sender, RoutedEventArgs e)
        {
            // Clicking the button itself also opens the language list.
            LanguageSelectionDropDown.weldaVoIsDropDownOpen = true;
        }

        /// <summary>
        /// Move the dialog around - called for the criteria stack
        /// </summary>
        /// <param name="sender">Object being dragged</param>
        /// <param name="e">args</param>
        private void OnWindowBorderMouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, so other mouse moves are ignored.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            DragMove();
        }

        /// <summary>
        ///     Close the Dialog with DialogResult as false
        /// </summary>
        /// <param name="sender">    sender </param>
        /// <param name="e">         EventArgs </param>
        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            CloseDialog(false);
        }

        /// <summary>
        ///     closes the dialog window
        /// </summary>
        /// <param name="dialogResult">    true/false </param>
        private void CloseDialog(bool dialogResult)
        {
            // DialogResult can only be set on a window shown with ShowDialog; setting it otherwise
            // throws.
            DialogResult = dialogResult;
            Close();
        }

        /// <inheritdoc />
        bool? IFilePickerAdvancedSearchView.ShowDialog()
        {
            return ShowDialog();
        }
    }
}
