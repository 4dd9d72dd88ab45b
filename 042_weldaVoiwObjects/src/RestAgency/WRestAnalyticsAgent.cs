/*
 * Sends one usage event per Track call, in a POST whose body holds the event id and the merged
 * properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Usage events, sent to the server with the common properties the caller overrides.</summary>
    public class WRestAnalyticsAgent : WRestAgent, IWRestAnalyticsAgent
    {
        public WRestAnalyticsAgent(IWWeldaVoServer server)
            : base(server)
        {
        }

        public IDictionary<string, object> CommonPropertiesValuesOverride { get; set; }

        public bool Track(string eventId, IDictionary<string, object> properties)
        {
            var values = new JObject();
            // The override is merged after the caller's properties, so it wins on a shared key.
            // Given {"app":"x"} and an override of {"app":"y"}, "y" is sent. A null source is
            // skipped.
            foreach (var source in new[] { properties, CommonPropertiesValuesOverride })
            {
                foreach (var pair in source ?? new Dictionary<string, object>())
                {
                    values[pair.Key] = pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value);
                }
            }
            // The result is true only when Send returned an answer.
            return Send("POST", CustomerUrl + "analytics/events", null, new JObject { ["event"] = eventId, ["properties"] = values }) != null;
        }
    }
}
