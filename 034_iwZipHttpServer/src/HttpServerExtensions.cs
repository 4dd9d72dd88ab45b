using System.Collections.Specialized;
using System.Linq;
using System.Net;

namespace iwZipHttpServer
{
    /// <summary>
    /// Conversions the handlers use on query parameters and context items.
    /// </summary>
    public static class HttpServerExtensions
    {
        /// <summary>
        /// "?name=value&amp;…" with names and values URL-encoded, or "" when there are none.
        /// </summary>
        public static string ToQueryString(this NameValueCollection values)
        {
            if (values == null || values.Count == 0)
            {
                return string.Empty;
            }
            return "?" + string.Join("&", values.AllKeys.SelectMany(key => values.GetValues(key).Select(value => WebUtility.UrlEncode(key) + "=" + WebUtility.UrlEncode(value))));
        }

        /// <summary>
        /// An int, or text holding one; false for anything else, null included.
        /// </summary>
        public static bool ToInteger(this object value, out int result)
        {
            if (value is int i)
            {
                result = i;
                return true;
            }
            return int.TryParse(value?.ToString(), out result);
        }
    }
}
