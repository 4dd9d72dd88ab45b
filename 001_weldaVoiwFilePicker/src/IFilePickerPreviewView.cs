/*
 * Describes a disposable preview view that can show an unable-to-access state, be enabled, request
 * browser loading, and load a FilePickerPreviewViewModel.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    using weldaVo.iwFilePicker.PreviewPanel;

    public interface IFilePickerPreviewView : IFilePickerCtrl, IDisposable
    {
        bool DisplayUnableToAccessView { get; set; }

        void EnableControl();

        event EventHandler LoadBrowserControl;

        void LoadWebBrowerControl(FilePickerPreviewViewModel previewViewModel);
    }
}
