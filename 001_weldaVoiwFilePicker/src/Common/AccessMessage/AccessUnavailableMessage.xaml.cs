using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.Common.AccessMessage
{
    /// <summary>
    /// Class to implement the user control for the Document Access Denied Message.
    /// </summary>
    public partial class AccessUnavailableMessage : UserControl, IFilePickerCtrl
    {
        /// <summary>
        /// Backing portal for the title text dependency property
        /// </summary>
        public static readonly DependencyProperty TitleTextProperty =
            DependencyProperty.Register("TitleText", typeof(string), typeof(AccessUnavailableMessage), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessUnavailableMessage" /> class
        /// </summary>
        public AccessUnavailableMessage()
        {
            // TitleText defaults to an empty string and binds two-way by default.
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the title text property
        /// </summary>
        public string TitleText
        {
            get { return (string)this.GetValue(TitleTextProperty); }
            set { this.SetValue(TitleTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets automation id
        /// </summary>
        public string AutomationId { get; set; } = "";

        /// <summary>
        /// Gets or sets automation help text
        /// </summary>
        public string AutomationHelpText { get; set; } = "";

        /// <summary>
        /// Gets or sets for the data context
        /// </summary>
        object IFilePickerCtrl.DataContext
        {
            get
            {
                // The explicit interface member forwards to the element's DataContext, so both
                // views share one value.
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }
    }
}
