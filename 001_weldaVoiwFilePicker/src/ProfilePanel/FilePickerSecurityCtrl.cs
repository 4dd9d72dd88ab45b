/*
 * A security row control that copies its AutomationId into the WPF automation properties and
 * re-raises its hyperlink's click as HyperlinkClick, which FilePickerProfilesPanel.Add forwards to
 * the panel's OnViewSecurityDetails.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    [ExcludeFromCodeCoverage]
    public partial class FilePickerSecurityCtrl : UserControl, IFilePickerCtrl
    {
        #region Private Members

        private string _automationId = "";

        #endregion

        #region Public Properties
        /// <summary>
        /// A settable factory, so code that creates the control through it gets whatever
        /// IFilePickerCtrl the delegate currently returns.
        /// </summary>
        public static Func<IFilePickerCtrl> CreateInstance { get; set; } = () => { return new FilePickerSecurityCtrl(); };

        public string AutomationId
        {
            get { return _automationId; }
            set
            {
                _automationId = value;
                // Setting AutomationIdProperty makes the id visible to UI automation clients; the
                // field serves the getter.
                this.SetValue(AutomationProperties.AutomationIdProperty, _automationId);
            }
        }

        public string AutomationHelpText { get; set; } = "";
        #endregion

        #region Constructor

        public FilePickerSecurityCtrl()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Event Handlers

        public event EventHandler HyperlinkClick;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Does nothing when no one has subscribed.
        /// </summary>
        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            HyperlinkClick?.Invoke(sender, e);
        }

        #endregion
    }
}
