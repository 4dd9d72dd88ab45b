/*
 * Analytics hook: builds a string-to-object info dictionary for an event id and tracks an event by
 * id.
 */
namespace weldaVo.iwFilePicker
{
    using System.Collections.Generic;
    using weldaVo.IWInterfaces;

    public interface IFilePickerAnalytic
    {
        Dictionary<string, object> GetFilePickerAnalyticInfo(string eventId);

        void Track(string eventId);
    }
}
