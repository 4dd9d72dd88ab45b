/*
 * Defines the picker presenter with a settable location, and a save variant that also implements
 * IWNewProfilePicker and carries a saved file name and an IWDocument.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    using global::weldaVo.IWInterfaces;
    using global::weldaVo.Work.Tools;

    public interface IFilePickerPresenter : IFiwFilePicker, IDisposable
    {
        IFilePickerContainer Location { get; set;}
    }

    public interface IFilePickerSavePresenter : IFilePickerPresenter, IWNewProfilePicker
    {
        string SavedFileName { get; set; }

        IWDocument Document { get; set; }
    }
}
