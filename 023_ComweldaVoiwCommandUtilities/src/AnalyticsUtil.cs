using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Usage analytics of the add-in commands. Events are written to the local product log only
    /// (marked for the cloud log, as WProdCloudLog does); nothing is sent over the network.
    /// </summary>
    public static class AnalyticsUtil
    {
        public static string GetLocale
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        /// <summary>The commands that are reported, with the event each one is reported as.</summary>
        public static Dictionary<string, string> CommandIdToEventIdMapping()
        {
            return new Dictionary<string, string>
            {
                { "weldaVo.WorkSiteOpen", "open document" },
                { "weldaVo.WorkSiteOpen2", "open document" },
                { "weldaVo.BSWorkSiteOpen", "open document" },
                { "weldaVo.OpenFileFrom", "open document" },
                { "weldaVo.WorkSiteSave", "save document" },
                { "weldaVo.BSWorkSiteSave", "save document" },
                { "weldaVo.WorkSiteSaveAsVersion", "save as new version" },
                { "weldaVo.BSWorkSiteSaveAsVersion", "save as new version" }
            };
        }

        public static void SendToSegment(string eventId, IWWeldaVoServer server, Dictionary<string, object> properties)
        {
            string values = string.Join(", ", (properties ?? new Dictionary<string, object>()).Select(p => p.Key + "=" + p.Value));
            WProdCloudLog.Info(string.Format("analytics event \"{0}\" server={1}: {2}", eventId, server?.Display_name, values), true);
        }
    }
}
