/*
 * Describes the profiles view, which holds child controls and raises events for security details
 * and location.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    public interface IFilePickerProfilesView : IFilePickerCtrl
    {
        event EventHandler OnViewSecurityDetails;

        event EventHandler OnViewLocation;

        void Add(IFilePickerCtrl ctrl);

        void Clear();
    }
}
