using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The product log of events worth reporting from the field. Entries go to the client log;
    /// the flag given with a message marks it for the cloud log as well, which this client
    /// records in the text, as it does measures and user events.
    /// </summary>
    public static class WProdCloudLog
    {
        public static void Info(string message, bool cloud = false) => Log.Info(Mark(message, cloud));

        public static void Warn(string message, bool cloud = false) => Log.Warn(Mark(message, cloud));

        public static void Error(string message, bool cloud = false) => Log.Error(Mark(message, cloud));

        public static void Error(string message, Exception ex) => Log.Error(message, ex);

        /// <summary>Logs the exception; true once it is recorded.</summary>
        public static bool PublishException(ExceptionType type, Exception ex, string message = null)
        {
            Log.PublishException(type, ex, message);
            return true;
        }

        public static bool PublishException(ExceptionType type, Exception ex, object message) => PublishException(type, ex, message?.ToString());

        /// <summary>Records a measure: a time in ms, or a set of named values.</summary>
        public static void TrackPerformance(PerformanceMetric metric, object value)
        {
            string text = value is IDictionary values
                ? string.Join(", ", values.Keys.Cast<object>().Select(key => key + "=" + values[key]))
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            Log.Info(Mark($"performance {metric}: {text}", true));
        }

        public static void TrackEvent(EventType eventType) => Log.Info(Mark($"event {eventType}", true));

        private static string Mark(string message, bool cloud) => cloud ? "[cloud] " + message : message;
    }
}
