/*
 * A WPF user control that fits the IFilePickerCtrl contract: it copies its automation id into the
 * UI Automation properties, offers a swappable static factory, and routes the interface's
 * DataContext to the control's own DataContext.
 */
using System.Windows.Controls;
using System;
using System.Windows.Automation;
namespace weldaVo.iwFilePicker.ProfilePanel
{
    public partial class FilePickerProfileCheckoutStatusCtrl : UserControl, IFilePickerCtrl
    {
 
        public string AutomationId
        {
            get
            {
                return _automationId;
            }
            set
            {
                _automationId = value;
                // The getter reads the field, so a value set straight on AutomationProperties is
                // not returned here.
                SetValue(AutomationProperties.AutomationIdProperty, _automationId);
            }
        }
        public string AutomationHelpText { get; set; }
        private string _automationId = string.Empty;
        public FilePickerProfileCheckoutStatusCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Callers can swap this delegate to build a different IFilePickerCtrl; by default it
        /// builds a new control.
        /// </summary>
        static public Func<IFilePickerCtrl> CreateInstance { get; set; } = () => { return new FilePickerProfileCheckoutStatusCtrl(); };
        /// <summary>
        /// return or set the data context of this control
        /// </summary>
        object IFilePickerCtrl.DataContext
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                // Setting it here also reaches the control's own bindings, since it sets the same
                // WPF DataContext.
                this.DataContext = value;
            }
        }

    }
}
