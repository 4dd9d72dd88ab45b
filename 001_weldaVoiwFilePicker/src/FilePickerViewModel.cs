/*
 * Holds the picker window's bindable state: caption, native-picker toggle, feedback text, size,
 * position and navigation details, plus a command that opens a help link.
 */
using System.Windows;
using System.Diagnostics;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.Common;
using weldaVo.Utilities;

namespace weldaVo.iwFilePicker
{
    public class FilePickerViewModel : BindableSource
    {
        /// <summary>
        /// FormText, UseNativeFilePicker and FilePickerSwitchFeedback raise change notification
        /// through SetField. The other properties are plain auto-properties that notify no one.
        /// </summary>
        private string _formText = string.Empty;
        private bool? _useNativeFilePicker = false;
        public string FormText
        {
            get => _formText;
            set => SetField(ref _formText, value);
        }

        public bool? UseNativeFilePicker
        {
            get => _useNativeFilePicker;
            set => SetField(ref _useNativeFilePicker, value);
        }

        /// <summary>
        /// The window defaults to 1200 by 800 until a caller sets another size.
        /// </summary>
        public double Width { get; set; } = 1200;

        public double Height { get; set; } = 800; 

        /// <summary>
        /// Created once per view model; executing it opens the help link.
        /// </summary>
        public DelegateCommand LearnMoreCommand { get; private set; } = new DelegateCommand(LearnMoreExecute );

        private static void LearnMoreExecute()
        {
            string learnMoreUrl = HelpLinkBuilder.GetNativeFilePickerLearnMoreLink();

            var psi = new ProcessStartInfo
            {
                FileName = learnMoreUrl,
                UseShellExecute = true
            };

            // UseShellExecute hands the link to the system's registered handler instead of
            // starting it as an executable.
            Process.Start(psi);
        }

        /// <summary>
        /// Starts as the localized feedback survey text.
        /// </summary>
        private string _filePickerSwitchFeedback = LocalizableResources.IDS_NATIVE_FILE_PICKER_FEEDBACK_SURVEY;
        public  string FilePickerSwitchFeedback
        {
            get => _filePickerSwitchFeedback;
            set => SetField(ref _filePickerSwitchFeedback, value);
        }



        // Handles window position
        public double Top { get; set; }

        /// <summary>
        /// Like Top, Left and WindowState are plain values with no change notification.
        /// </summary>
        public double Left { get; set; }

        public WindowState WindowState { get; set; }

        public string BreadCrumbClickedSource { get; set; }

        public IFilePickerContainer SegmentContainer { get; set; }

        public string ButtonToolTip { get; set; }
    }
}
