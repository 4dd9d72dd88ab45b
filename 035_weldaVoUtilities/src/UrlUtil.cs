using System;

namespace weldaVo.Utilities
{
    /// <summary>Checks and parts of server and document URLs.</summary>
    public static class UrlUtil
    {
        /// <summary>
        /// An absolute http or https URL; with allowOtherSchemes, any absolute URL but a local or
        /// UNC file path.
        /// </summary>
        public static bool IsValidURL(string text, bool allowOtherSchemes = false)
        {
            if (string.IsNullOrWhiteSpace(text) || !Uri.TryCreate(text, UriKind.Absolute, out Uri uri))
            {
                return false;
            }
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || (allowOtherSchemes && !uri.IsFile && !uri.IsUnc);
        }

        /// <summary>"https://srv.example:443/api" gives "srv.example", or "srv.example:443" without dropPort.</summary>
        public static string GetRelativeUrl(string url, bool dropPort)
        {
            if (!Uri.TryCreate(url ?? string.Empty, UriKind.Absolute, out Uri uri))
            {
                return url;
            }
            return dropPort || uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port;
        }

        /// <summary>"https://srv.example/api/v2" gives "https://srv.example".</summary>
        public static string GetHostUrl(string url)
        {
            return Uri.TryCreate(url ?? string.Empty, UriKind.Absolute, out Uri uri) ? uri.GetLeftPart(UriPartial.Authority) : url;
        }
    }
}
