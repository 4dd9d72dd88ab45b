/*
 * Previews one IWDocument and is disposable.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    using global::weldaVo.IWInterfaces;

    public interface IFilePickerPreviewPresenter : IDisposable
    {
        void PreviewIwDocument(IWDocument wDocument);
    }
}
