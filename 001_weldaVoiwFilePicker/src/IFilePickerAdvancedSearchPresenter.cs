namespace weldaVo.iwFilePicker
{
    using System;
    using weldaVo.IWInterfaces;

    /// <summary>
    /// Presents the modal advanced search dialog and holds its result. Dispose it when done.
    /// </summary>
    public interface IFilePickerAdvancedSearchPresenter : IDisposable
    {
        /// <summary>
        /// Gets or sets Caller type
        /// </summary>
        OpenFormCallerType OpenFormCaller { get; set; }

        /// <summary>
        /// Gets or Sets Advanced Search Info
        /// </summary>
        IFilePickerAdvancedSearchInfo AdvancedSearchInfo { get; set; }

        /// <summary>
        /// Shows the Dialog Box.
        /// </summary>
        /// <returns> This method will not return until the dialog box has been closed by the user. Returns nullable value of type bool that specifies whether the activity was accepted (true) or canceled (false).</returns>
        Nullable<bool> ShowDialog();
    }
}
