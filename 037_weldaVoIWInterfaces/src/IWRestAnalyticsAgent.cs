using System.Collections.Generic;

namespace weldaVo.IWInterfaces
{
    /// <summary>Sends usage events to the analytics service.</summary>
    public interface IWRestAnalyticsAgent
    {
        IDictionary<string, object> CommonPropertiesValuesOverride { get; set; }
        bool Track(string eventId, IDictionary<string, object> properties);
    }
}
