/*
 * Builds the property dictionary attached to command analytics events and sends it.
 * SendCommandEventToSegment first maps a command id to an event id, and only when a mapping exists
 * does UpdateCommandEvent choose a source label by command id. That label is added to a fresh copy
 * of the default properties, which hold the locale and the integration configuration.
 */
using System.Collections.Generic;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwCommandUtilities
{
    public static class CommandAnalytics
    {
        /// <summary>
        /// Builds a new dictionary on each call, so callers can add keys without touching later
        /// events, and the integration configuration is re-read each time.
        /// </summary>
        public static Dictionary<string, object> DefaultNgcProperties() => new Dictionary<string, object>
        {
            {"locale", AnalyticsUtil.GetLocale },
            {"ngc_integrationConfig", NgcUtility.GetNgcIntegrationConfig() }
        };
        private static Dictionary<string, object> UpdateCommandEvent(string commanId)
        {
            if (!string.IsNullOrEmpty(commanId))
            {
                // Ids not listed here fall through to the default properties with no "source" key;
                // null or empty ids skip the switch entirely.
                switch (commanId)
                {
                    case "weldaVo.WorkSiteOpen2":
                    case "weldaVo.OpenFileFrom":
                    case "weldaVo.BSWorkSiteSaveAsVersion":
                        return UpdateDefaultNgcProperties("backstage button");
                    case "weldaVo.WorkSiteOpen":     
                    case "weldaVo.WorkSiteSave":
                    case "weldaVo.WorkSiteSaveAsVersion":
                        return UpdateDefaultNgcProperties("ribbon button");
                    case "weldaVo.BSWorkSiteSave":
                        return UpdateDefaultNgcProperties("backstage - save to weldaVo");
                    case "weldaVo.BSWorkSiteOpen":
                        return UpdateDefaultNgcProperties("backstage - open from weldaVo");                
                }
            }
            return DefaultNgcProperties();
        }
        private static Dictionary<string, object> UpdateDefaultNgcProperties(string source)
        {
            // Copies the defaults and then adds "source"; the initializer's Add would throw on a
            // duplicate key, but the defaults never hold "source".
            var eventProperties = new Dictionary<string, object>(DefaultNgcProperties())
            {
                {"source", source }
            };
            return eventProperties;
        }
        public static void SendCommandEventToSegment(IWWeldaVoServer server, string commanId)
        {
            string eventId;
            // TryGetValue leaves eventId null for an unknown command, so unmapped commands send
            // nothing.
            AnalyticsUtil.CommandIdToEventIdMapping().TryGetValue(commanId, out eventId);
            if (!string.IsNullOrEmpty(eventId))
            {
                var dictProperties = UpdateCommandEvent(commanId);
                AnalyticsUtil.SendToSegment(eventId, server, dictProperties);
            }
        }
    }
}
