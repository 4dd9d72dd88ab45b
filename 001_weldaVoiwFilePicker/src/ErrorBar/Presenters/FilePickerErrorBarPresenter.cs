/*
 * Drives an error bar by writing text and visibility into a view model, which it creates and binds
 * as the view's DataContext. Offline form types always show the offline text with the button
 * hidden, whatever text is passed. The view's button click is re-raised as ErrorButtonClick with
 * this presenter as sender.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.ErrorBar.ViewModels;
using System;
using System.Windows;

namespace weldaVo.iwFilePicker.ErrorBar.Presenters
{
    public class FilePickerErrorBarPresenter : IFilePickerErrorBarPresenter
    {
        #region Private Members
        private readonly IFilePickerErrorBarView _errorBarView;
        private readonly IFilePickerErrorBarViewModel _errorBarViewModel;
        #endregion

        #region Public Members
        /// <summary>
        /// Error Text Holder
        /// </summary>
        public string ErrorText
        {
            get { return _errorBarViewModel.ErrorText; }
            set
            {
                // FormType must be set before ErrorText, because this setter reads it to pick the
                // offline text and the button state.
                if (_errorBarViewModel == null)
                    return;

                if (FormType == IWEnumFormType.FormType_Open_Offline || FormType == IWEnumFormType.FormType_Save_Offline)
                {
                    // The passed value is ignored on offline forms.
                    _errorBarViewModel.ErrorText = _errorBarViewModel.OffLineText;
                    ErrorButtonVisibility = Visibility.Collapsed;
                }
                else
                {
                    _errorBarViewModel.ErrorText = value;
                }
                // Null or whitespace-only text hides the bar; any other text shows the bar, and
                // the button on forms that are not offline.
                if (_errorBarViewModel.ErrorText != null && _errorBarViewModel.ErrorText.Trim() != string.Empty)
                {
                    ErrorBarVisibility = Visibility.Visible;
                    if (FormType != IWEnumFormType.FormType_Open_Offline && FormType != IWEnumFormType.FormType_Save_Offline)
                        ErrorButtonVisibility = Visibility.Visible;
                }
                else
                {
                    // Blank text collapses only the bar. For example, on an online form, "Retry"
                    // shows the bar and the button, and a later "  " hides the bar but leaves
                    // ErrorButtonVisibility Visible.
                    ErrorBarVisibility = Visibility.Collapsed;
                }
            }
        }
        public Visibility ErrorBarVisibility
        {
            get { return _errorBarViewModel.ErrorBarVisibility; }
            set { _errorBarViewModel.ErrorBarVisibility = value; }
        }

        public string ButtonText
        {
            get { return _errorBarViewModel.ButtonText; }
            set { _errorBarViewModel.ButtonText = value; }
        }

        public Visibility ErrorButtonVisibility
        {
            get { return _errorBarViewModel.ErrorButtonVisibility; }
            set { _errorBarViewModel.ErrorButtonVisibility = value; }
        }

        public IWEnumFormType FormType { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Protected, so instances come from CreateInstance or a subclass. The view's button event
        /// is wired here, once per presenter.
        /// </summary>
        protected FilePickerErrorBarPresenter(IFilePickerErrorBarView view)
        {
            _errorBarView = view ?? throw new ArgumentNullException(nameof(view));
            _errorBarViewModel = FilePickerErrorBarViewModel.CreateInstance();
            _errorBarView.FilePickerError_ButtonClick += FilePickerError_ButtonClick;
            _errorBarView.DataContext = _errorBarViewModel;
        }
        #endregion

        #region Public Events
        public event EventHandler ErrorButtonClick;

        #endregion

        private void FilePickerError_ButtonClick(object sender, RoutedEventArgs e)
        {
            // EventArgs are passed as null, not EventArgs.Empty.
            ErrorButtonClick?.Invoke(this, null);
        }

        public static Func<IFilePickerErrorBarView, IFilePickerErrorBarPresenter> CreateInstance { get; set; } = 
                view => new FilePickerErrorBarPresenter(view);
    }
}
