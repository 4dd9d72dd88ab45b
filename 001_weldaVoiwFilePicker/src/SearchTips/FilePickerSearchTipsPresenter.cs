/*
 * Sets the tips view model on the view once, at construction, and guards ShowDialog with the
 * view's IsSearchTipsOpen flag.
 */
using System;

namespace weldaVo.iwFilePicker.SearchTips
{
    /// <summary>Shows the search tips dialog; while it is open, asking again does nothing.</summary>
    public class FilePickerSearchTipsPresenter : IFilePickerSearchTipsPresenter
    {
        public static Func<IFilePickerSearchTipsView, IFilePickerSearchTipsPresenter> CreateInstance { get; set; } =
            view => new FilePickerSearchTipsPresenter(view);

        private readonly IFilePickerSearchTipsView _view;

        private FilePickerSearchTipsPresenter(IFilePickerSearchTipsView view)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _view.DataContext = new FilePickerSearchTipViewModel();
        }

        public bool? ShowDialog(object owner)
        {
            if (_view.IsSearchTipsOpen)
            {
                // Null, unlike false, tells the caller that no dialog was shown.
                return null;
            }

            _view.IsSearchTipsOpen = true;
            try
            {
                return _view.ShowDialog(owner);
            }
            finally
            {
                // Cleared in finally, so a ShowDialog that throws doesn't leave the dialog blocked
                // for good.
                _view.IsSearchTipsOpen = false;
            }
        }
    }
}
