/*
 * Holds the error bar's bindable text and visibility, with both parts hidden until text is set.
 * OffLineText is loaded once from localized resources in the constructor, and the presenter
 * substitutes it on offline forms.
 */
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.Common;
using System.Windows;

namespace weldaVo.iwFilePicker.ErrorBar.ViewModels
{
    public class FilePickerErrorBarViewModel : BindableSource, IFilePickerErrorBarViewModel
    {
        /// <summary>
        /// Empty strings, not null, so bindings see text from the start.
        /// </summary>
        private string _errorText = "";
        private string _buttonText = "";
        private Visibility _errorBarVisibility = Visibility.Collapsed;
        private Visibility _errorButtonVisibility = Visibility.Collapsed;


        public string ErrorText
        {
            get { return _errorText; }
            set { SetField(ref _errorText, value); }
        }

        public string ButtonText
        {
            get { return _buttonText; }
            set { SetField(ref _buttonText, value); }
        }

        public Visibility ErrorBarVisibility
        {
            get { return _errorBarVisibility; }
            set { SetField(ref _errorBarVisibility, value); }
        }

        public Visibility ErrorButtonVisibility
        {
            get { return _errorButtonVisibility; }
            set { SetField(ref _errorButtonVisibility, value); }
        }

        /// <summary>
        /// A plain property without change notification. A later change is not pushed to bindings
        /// by this class.
        /// </summary>
        public string OffLineText { get; set; }

        #region Constructor
        public FilePickerErrorBarViewModel()
        {
            OffLineText = LocalizableResources.NATIVE_FILE_PICKER_WORK_OFFLINE_TEXT_LABEL;
            ErrorBarVisibility = Visibility.Collapsed;
            ErrorButtonVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Static factory returning the interface type, used by the presenter's constructor.
        /// </summary>
        public static IFilePickerErrorBarViewModel CreateInstance()
        {
            return new FilePickerErrorBarViewModel();
        }

        #endregion
    }
}
