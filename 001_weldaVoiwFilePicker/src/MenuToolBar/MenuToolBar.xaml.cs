/*
 * Provides the file picker's toolbar, with buttons for refresh, grid settings, the properties
 * toggle, new folder and load more, plus labels for the total and selected record counts. Button
 * handlers wired from the markup only re-raise matching public events, which a presenter
 * subscribes to. The presenter pushes count text and Load more visibility in through plain
 * properties that write straight to the named controls. Tooltips, the properties toggle state and
 * new-folder visibility are dependency properties, so they can take bindings.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#endregion

namespace weldaVo.iwFilePicker.MenuToolBar
{
    /// <summary>
    /// Interaction logic for MenuToolBar.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class MenuToolBar : UserControl, IMenuToolBarView, IFilePickerCtrl
    {
        #region Dependency Property

        /// <summary>
        /// Each tooltip dependency property defaults to an empty string, so reading one that was
        /// never set gives empty text rather than null.
        /// </summary>
        public static readonly DependencyProperty RefreshButtonToolTipProperty = DependencyProperty.Register("RefreshButtonToolTip", typeof(string), typeof(MenuToolBar), new PropertyMetadata(string.Empty));

        public string RefreshButtonToolTip
        {
            get => (string)GetValue(RefreshButtonToolTipProperty);
            set => SetValue(RefreshButtonToolTipProperty, value);
        }

        public static readonly DependencyProperty GridSettingsButtonToolTipProperty = DependencyProperty.Register("GridSettingsButtonToolTip", typeof(string), typeof(MenuToolBar), new PropertyMetadata(string.Empty));

        public string GridSettingsButtonToolTip
        {
            get => (string)GetValue(GridSettingsButtonToolTipProperty);
            set => SetValue(GridSettingsButtonToolTipProperty, value);
        }
        public static readonly DependencyProperty PropertiesButtonToolTipProperty = DependencyProperty.Register("PropertiesButtonToolTip", typeof(string), typeof(MenuToolBar), new PropertyMetadata(string.Empty));

        public string PropertiesButtonToolTip
        {
            get => (string)GetValue(PropertiesButtonToolTipProperty);
            set => SetValue(PropertiesButtonToolTipProperty, value);
        }

        public static readonly DependencyProperty NewFolderButtonToolTipProperty = DependencyProperty.Register("NewFolderButtonToolTip", typeof(string), typeof(MenuToolBar), new PropertyMetadata(string.Empty));

        public string NewFolderButtonToolTip
        {
            get => (string)GetValue(NewFolderButtonToolTipProperty);
            set => SetValue(NewFolderButtonToolTipProperty, value);
        }

        /// <summary>
        /// This property binds two-way by default, so a binding on it writes the toggle state back
        /// to its source without asking for two-way mode. Its default is false rather than null.
        /// </summary>
        public static readonly DependencyProperty PropertiesButtonIsCheckedProperty = DependencyProperty.Register("PropertiesButtonIsChecked", typeof(bool?), typeof(MenuToolBar), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool? PropertiesButtonIsChecked
        {
            get => (bool?)GetValue(PropertiesButtonIsCheckedProperty);
            set => SetValue(PropertiesButtonIsCheckedProperty, value);
        }

        /// <summary>
        /// Defaults to true, so the new folder button counts as visible until something sets it
        /// otherwise.
        /// </summary>
        public static readonly DependencyProperty IsNewFolderButtonVisibleProperty = DependencyProperty.Register("IsNewFolderButtonVisible", typeof(bool),
             typeof(MenuToolBar), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        public bool IsNewFolderButtonVisible
        {
            get => (bool)GetValue(IsNewFolderButtonVisibleProperty);
            set => SetValue(IsNewFolderButtonVisibleProperty, value);
        }

        #endregion
        #region IFilePickerCtrl implementation

        public string AutomationId { get; set; } = "";
        public string AutomationHelpText { get; set; } = "";

        #endregion  
        #region Implementation of IMenuToolBarView

        public event EventHandler<bool?> PropertiesButtonCheckedChanged;
        public event EventHandler RefreshButtonClick;
        public event EventHandler GridSettingButtonClick;
        public event EventHandler PropertiesButtonClick;
        public event EventHandler NewFolderButtonClick;
        public event EventHandler LoadMoreButtonClick;

        private string _dataGridRecordCountText = "";
        /// <summary>
        /// The setter trims the text before storing and showing it. Empty or whitespace-only text
        /// clears the label and hides it; anything else is shown, so "  120 items " becomes "120
        /// items". If the named label does not exist yet, the assignment is dropped and the stored
        /// text keeps its old value.
        /// </summary>
        public string DataGridRecordCountText
        {
            get => _dataGridRecordCountText;
            set
            {
                if (LabelDataGridRecordCount == null)
                    return;

                if (string.IsNullOrEmpty(value.Trim()))
                {
                    _dataGridRecordCountText = "";
                    LabelDataGridRecordCount.Content = "";
                    // Hidden, unlike Collapsed, keeps the label's space in the layout, so nearby
                    // toolbar items do not shift when the count disappears.
                    LabelDataGridRecordCount.Visibility = Visibility.Hidden;
                    return;
                }

                _dataGridRecordCountText = value.Trim();
                LabelDataGridRecordCount.Content = value.Trim();
                LabelDataGridRecordCount.Visibility = Visibility.Visible;
            }
        }

        private string _dataGridSelectedRecordCountText = "";
        /// <summary>
        /// Works like DataGridRecordCountText, but for the selected-count label. The presenter
        /// sends empty text when zero or fewer rows are selected, which hides this label.
        /// </summary>
        public string DataGridSelectedRecordCountText
        {
            get => _dataGridSelectedRecordCountText;
            set
            {
                if (LabelDataGridSelectedRecordCount == null)
                    return;

                if (string.IsNullOrEmpty(value.Trim()))
                {
                    _dataGridSelectedRecordCountText = "";
                    LabelDataGridSelectedRecordCount.Content = "";
                    LabelDataGridSelectedRecordCount.Visibility = Visibility.Hidden;
                    return;
                }

                _dataGridSelectedRecordCountText = value.Trim();
                LabelDataGridSelectedRecordCount.Content = value.Trim();
                LabelDataGridSelectedRecordCount.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reads as Collapsed while the button does not exist yet, and ignores writes in that case.
        /// </summary>
        public Visibility LoadMoreButtonVisibility
        {
            get => LoadMoreweldaVoButton?.Visibility ?? Visibility.Collapsed;
            set
            {
                if (LoadMoreweldaVoButton == null)
                    return;

                LoadMoreweldaVoButton.Visibility = value;
            }
        }
        #endregion

        public MenuToolBar()
        {
            InitializeComponent();
        }

        #region Event Handler

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshButtonClick?.Invoke(sender, e);
        }

        private void GridSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            GridSettingButtonClick?.Invoke(sender, e);
        }

        /// <summary>
        /// Passes on the toggle's IsChecked, which can be null for a three-state toggle; if the
        /// event did not come from a ToggleButton, false is passed instead. The sender handed on is
        /// the handler's sender, not e.Source.
        /// </summary>
        private void PropertiesButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (e.Source is ToggleButton toggleButton)
                PropertiesButtonCheckedChanged?.Invoke(sender, toggleButton.IsChecked);
            else
                PropertiesButtonCheckedChanged?.Invoke(sender, false);
        }

        private void PropertiesButton_Click(object sender, RoutedEventArgs e)
        {
            PropertiesButtonClick?.Invoke(sender, e);
        }

        private void New_Folder_Button_Click(object sender, RoutedEventArgs e)
        {
            NewFolderButtonClick?.Invoke(sender, e);
        }

        #endregion

        #region Events

        private void LoadMoreweldaVoButton_Click(object sender, RoutedEventArgs e)
        {
            LoadMoreButtonClick?.Invoke(sender, e);
        }

        /// <summary>
        /// When Tab is pressed, moves keyboard focus onto the button that saw the key. e.Handled
        /// stays false, so the key continues its normal routing after focus is set.
        /// </summary>
        private static void Handle_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var button = sender as Button;
            if (null != button)
            {
                if (e.Key == Key.Tab)
                {
                    button.Focus();
                }
            }
        }
        #endregion
    }
}
