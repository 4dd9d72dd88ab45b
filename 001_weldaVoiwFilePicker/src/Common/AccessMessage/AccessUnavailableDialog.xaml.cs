using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.Common.AccessMessage
{
    /// <summary>
    /// Interaction logic for AccessUnavailableDialog.xaml
    /// </summary>
    public partial class AccessUnavailableDialog : Window
    {
        /// <summary>
        /// Backing field for the file picker container property
        /// </summary>
        private IFilePickerContainer filePickerContainer;

        /// <summary>
        /// Backing field for the title text string
        /// </summary>
        private string titleText = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessUnavailableDialog"/> class
        /// </summary>
        public AccessUnavailableDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the file picker container.
        /// Note that the setter will set the title text value, which will overwrite any setting for the titleText field.
        /// </summary>
        public IFilePickerContainer FilePickerContainer
        {
            get { return this.filePickerContainer; }

            set
            {
                // Setting the container always replaces titleText, either with an empty string or
                // with the localized title.
                this.filePickerContainer = value;

                if (this.filePickerContainer == null)
                {
                    this.titleText = string.Empty;
                    return;
                }

                // The "{0}" placeholder is filled with Replace rather than string.Format, so other
                // braces in the resource text are left alone.
                this.titleText = LocalizableResources.NFP_LOCATION_NOT_AVAILABLE_DIALOG_TITLE_TEXT.Replace("{0}", this.filePickerContainer.Name);
            }
        }

        /// <summary>
        /// Handler for the mouse move to set the move of the dialog box
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">The mouse event arguments</param>
        private void OnWindowBorderMouseMove(object sender, MouseEventArgs e)
        {
            // Dragging starts only while the left button is held; DragMove throws if the button is
            // not pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// The click event handler for the dialog box close button
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">The mouse event arguments</param>
        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handler for the Close button click event
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">The mouse event arguments</param>
        private void weldaVoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handler for setting the automation Name the access unavailable dialog window loaded
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">The mouse event arguments</param>
        private void AccessUnavailableWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The title is copied when the window loads, so setting FilePickerContainer after that
            // does not update the text shown.
            this.AccessUnavailableMessageView.TitleText = this.titleText;

            // With no container the automation name uses the general not-available text instead of
            // the title.
            if (string.IsNullOrEmpty(this.titleText))
            {
                // The two parts are joined with a period and two spaces so a screen reader pauses
                // between them.
                this.AccessUnavailableWindow.SetValue(AutomationProperties.NameProperty, LocalizableResources.NFP_LOCATION_NOT_AVAILABLE_TEXT + ".  " + LocalizableResources.NFP_LOCATION_NOT_AVAILABLE_BOTTOM_TEXT);
            }
            else
            {
                // This uses the same separator as the branch without a container.
                this.AccessUnavailableWindow.SetValue(AutomationProperties.NameProperty, this.titleText + ".  " + LocalizableResources.NFP_LOCATION_NOT_AVAILABLE_BOTTOM_TEXT);
            }
        }
    }
}
