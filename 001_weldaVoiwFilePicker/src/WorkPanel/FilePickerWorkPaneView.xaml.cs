/*
 * WPF code-behind for the side work pane. It exposes the four sub-panels and the tab control
 * through IFilePickerWorkPaneView and turns tab and visibility changes into events. The Visible
 * setter raises VisibleChanged and, when the pane is shown, also raises SelectionChanged with the
 * current tab. A listener can then load content that it skipped while the pane was hidden. The
 * profiles panel's security-details request is passed on as ViewSecurityDetailsClicked.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using weldaVo.iwFilePicker.PreviewPanel;
using weldaVo.iwFilePicker.ProfilePanel;
using weldaVo.iwFilePicker.SecurityPanel;
using weldaVo.iwFilePicker.VersionPanel;

namespace weldaVo.iwFilePicker.WorkPanel
{
    [ExcludeFromCodeCoverage]
    public partial class FilePickerWorkPaneView : IFilePickerWorkPaneView
    {
        public FilePickerWorkPaneView()
        { 
            InitializeComponent();
        }

        /// <summary>
        /// Carries a tab index. From Visible it is TabControl.SelectedIndex, and from OnSelected it
        /// is the selected item's TabIndex.
        /// </summary>
        public event EventHandler<int> SelectionChanged;
        public event EventHandler<bool> VisibleChanged;
        public event EventHandler ViewSecurityDetailsClicked;
        public string AutomationId { get; set; } = string.Empty;
        
        public string AutomationHelpText { get; set; } = string.Empty;

        public IFilePickerProfilesView ProfilesPanel => PartProfilesPanel;
        public IFilePickerSecurityView SecurityPanel => PartSecurityPanel;
        public IFilePickerVersionView VersionPanel => PartVersionPanel;
        public IFilePickerPreviewView PreviewPanel => PartPreviewPanel;

        public int SelectedTab
        {
            get => TabControl.SelectedIndex;
            set => TabControl.SelectedIndex = value;
        }

        public bool Visible
        {
            get => Visibility == Visibility.Visible;
            set
            {
                // Collapsed rather than Hidden, so a hidden pane takes no layout space.
                Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                VisibleChanged?.Invoke(this, value);

                // Raised only when the pane is shown. The presenter's View returns early while the
                // pane is hidden, so this event is what loads the current tab on reveal.
                if (value)
                    SelectionChanged?.Invoke(this, TabControl.SelectedIndex);
            }
        }

        /// <summary>
        /// The ShowXxxTab methods change only a tab's visibility. They never change which tab is
        /// selected.
        /// </summary>
        public void ShowVersionTab(bool bShow)
        {
            VersionTab.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ShowPreviewTab(bool bShow)
        {
            PreviewTab.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ShowSecurityTab(bool bShow)
        {
            SecurityTab.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Subscribed here rather than in the constructor, after InitializeComponent has
            // created PartProfilesPanel.
            PartProfilesPanel.OnViewSecurityDetails += PartProfilesPanel_OnViewSecurityDetails;
        }

        private void PartProfilesPanel_OnViewSecurityDetails(object sender, EventArgs e)
        {
            this.ViewSecurityDetailsClicked?.Invoke(sender, e);
        }

        private void OnSelected(object sender, RoutedEventArgs e)
        {
            var control = sender as System.Windows.Controls.TabItem;
            // Ignores senders that are not TabItems and items that are not selected. For example,
            // a TabItem that arrives with IsSelected false raises nothing.
            if (!(control?.IsSelected ?? false))
                return;
            
            SelectionChanged?.Invoke(sender, control.TabIndex);
        }
    }
}
