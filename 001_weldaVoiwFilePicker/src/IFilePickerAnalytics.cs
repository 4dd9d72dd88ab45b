/*
 * Analytics sender state: a settable server and window size strings, read-only client, view,
 * browser, channel and locale descriptors, and a dictionary that overrides common property values.
 */
namespace weldaVo.iwFilePicker
{
    using System.Collections.Generic;
    using weldaVo.IWInterfaces;

    public interface IFilePickerAnalytics
    {
        IWWeldaVoServer ServerInstance { get; set; }

        string ClientVersion { get; }

        string WindowWidth { get; set; }

        string WindowHeight { get; set; }

        string ActiveView { get; }

        string Browser { get; }

        string ClientComponent { get; }

        IDictionary<string, object> SegmentCommonPropertiesValuesOverride { get; set; }

        string UserSelectedChannel { get; }

        string Locale { get; }

        /// <summary>
        /// Properties default to null, so callers may pass only the event id; the bool result
        /// reports the outcome to the caller.
        /// </summary>
        bool SendDataToSegment(string eventId, IDictionary<string, object> properties = null);
    }
}
