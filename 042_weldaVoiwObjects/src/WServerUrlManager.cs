using System;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>Makes object ids unique across the servers the client knows.</summary>
    public static class WServerUrlManager
    {
        /// <summary>
        /// The id prefixed with the server's host and port, e.g. "srv.example:8080/DB!12.1";
        /// the id alone when the URL is empty.
        /// </summary>
        public static string GetInternalID(string serverUrl, string id)
        {
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(serverUrl))
            {
                return id;
            }
            return UrlUtil.GetRelativeUrl(serverUrl, false).ToLowerInvariant() + "/" + id;
        }
    }
}
