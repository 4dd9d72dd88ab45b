namespace weldaVo.iwFilePicker
{
    using System;
    using weldaVo.iwFilePicker.AddRemoveColumn;
    using weldaVo.IWInterfaces;

    /// <summary>
    /// Interface for FilePicker add/remove column dialog presenter
    /// </summary>
    public interface IFilePickerAddRemoveColumnDialogPresenter : IDisposable
    {
        /// <summary>
        /// To add a column
        /// </summary>
        /// <param name="filePickerAddRemoveColumnDialogViewModel"> Column to be added</param>
        void AddRemoveColumn(FilePickerAddRemoveColumnDialogViewModel filePickerAddRemoveColumnDialogViewModel);

        /// <summary>
        /// Gets the configured columns as WSProfileAttributeID collection
        /// </summary>
        WSProfileAttributeID[] GetConfiguredColumns { get; }

        /// <summary>
        /// Shows the Dialog Box in a non-modal state.
        /// </summary>
        /// <param name="owner">
        /// Specifies the window that owns the dialog box, to set the owner of this Window. In terms of Z-Order, a owned window is always on top of its owner. It will also be minimized when its owner is.
        /// Configuration of owner window is left to the responsibility of the framework on which this SDK is based upon.Pass null if owner is not needed.
        /// </param>
        /// <returns> This method will not return until the dialog box has been closed by the user. Returns nullable value of type bool that specifies whether the activity was accepted (true) or canceled (false). The return value is the value of the <see cref="DialogResult"/> property before a dialog box closes.</returns>
        Nullable<bool> ShowDialog(object owner);

        /// <summary>
        /// Result value read when the dialog closes; ShowDialog returns it.
        /// </summary>
        bool DialogResult { get; set; }

        /// <summary>
        /// This method is used by the client to trigger the client to show the Add Remove Column dialog
        /// </summary>
        /// <param name="oCurrent"> Current file picker container</param>
        /// <param name="serverInstance"> Server instance to access columns</param>
        /// <param name="owner">
        /// Specifies the window that owns the dialog box, to set the owner of this Window. In terms of Z-Order, a owned window is always on top of its owner. It will also be minimized when its owner is.
        /// Configuration of owner window is left to the responsibility of the framework on which this SDK is based upon.Pass null if owner is not needed.
        /// </param>
        void ShowDialogEx(IFilePickerContainer oCurrent, IWWeldaVoServer serverInstance, object owner);

        /// <summary>
        /// Gets or sets a bool to indicate if Reset() implementation invoked
        /// </summary>
        bool ResetClicked { get; }

        /// <summary>
        /// Gets or sets grid specific configuration Id
        /// </summary>
        string GridConfigurationId { get; set; }
    }
}
