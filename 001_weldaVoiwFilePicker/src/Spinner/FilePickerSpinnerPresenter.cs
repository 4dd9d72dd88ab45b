/*
 * Forwards Begin and Stop calls to a spinner view, keeping callers apart from the WPF control.
 * Instances come only from the CreateInstance delegate, since the constructor is private and
 * rejects a null view.
 */
using System;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.Spinner
{
    public class FilePickerSpinnerPresenter : IFilePickerSpinnerPresenter
    {
        #region Instance members

        private readonly IFilePickerSpinner _view;

        #endregion

        #region Ctor

        private FilePickerSpinnerPresenter(IFilePickerSpinner view)
        {
            this._view = view ?? throw new ArgumentNullException(nameof(view));
        }

        #endregion

        #region Public method

        public void Begin()
        {
            this._view.Begin();
        }

        public void Stop()
        {
            this._view.Stop();
        }

        /// <summary>
        /// Settable factory; assigning another delegate changes what every later call returns.
        /// </summary>
        public static Func<IFilePickerSpinner, IFilePickerSpinnerPresenter> CreateInstance { get; set; } =
            (IFilePickerSpinner view) =>
            {
                return new FilePickerSpinnerPresenter(view);
            };

        #endregion
    }
}
