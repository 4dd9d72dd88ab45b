using System.Collections.Generic;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Analytics;
using weldaVo.iwFilePicker.DataService;

namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// The picker's usage events: one analytics instance per open picker, made once the window
    /// has loaded, through which the presenters send their events. Before that, and when the
    /// server has no analytics agent, events are dropped.
    /// </summary>
    public static class FilePickerSegmentHandler
    {
        private static IFilePickerAnalytics _analytics;

        public static void CreateFilePickerAnalyticsInstance(IFilePickerAnalyticsCommonProperties commonProperties)
        {
            _analytics = new FilePickerAnalytics(commonProperties.EnumFormType)
            {
                ServerInstance = commonProperties.Server,
                WindowHeight = commonProperties.WindowHeight,
                WindowWidth = commonProperties.WindowWidth
            };
        }

        public static string GetActiveView() => FilePickerSegmentActiveView.GetActiveView();

        public static bool SendDataToSegment(string eventId, IDictionary<string, object> properties = null)
        {
            return _analytics?.SendDataToSegment(eventId, properties) ?? true;
        }

        /// <summary>The kind of object an event is about ("document", "email", "workspace", "folder", "client") and its name.</summary>
        public static string GetSegmentSelectedObject(IWObject wObject, out string name)
        {
            switch (wObject)
            {
                case IWEmail email:
                    name = email.Subject;
                    return "email";
                case IWDocument document:
                    name = document.Description;
                    return "document";
                case IWWorkspace workspace:
                    name = workspace.Name;
                    return "workspace";
                case IWFolder folder:
                    name = folder.Name;
                    return "folder";
                case IWClient client:
                    name = client.Description;
                    return "client";
                default:
                    name = string.Empty;
                    return string.Empty;
            }
        }
    }
}
