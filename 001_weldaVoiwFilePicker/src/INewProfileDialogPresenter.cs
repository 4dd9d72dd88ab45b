/*
 * Disposable presenter for the new profile dialog. It holds the target folder and document,
 * allowed file types and initial required fields, returns the changed property segments, and shows
 * an asynchronous dialog with a nullable result.
 */
using weldaVo.IWInterfaces;
using weldaVo.Work.Tools.WPickerData;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace weldaVo.iwFilePicker
{
    public interface INewProfileDialogPresenter : IDisposable
    {
        IWFolder Folder { get; set; }
        IWDocument Document { get; set; }
        List<weldaVo.iwFilePicker.ProfilePanel.FilePickerProfPropSegmentModel> GetChangedPropertis();
        WSaveTypeFilters FileTypes { get; set; }
        List<WSProfileAttributeID> InitialRequiredFields { get; set; }
        Task<bool?> ShowDialog(object owner);
    }
}
