/*
 * Builds tracker URLs for a server. The start URL is looked up in the per-user registry under
 * Tracker\Servers, using the server's base URL without trailing slashes as the value name, and
 * falls back to ConfigFileReader.TrackerUrl; the plain overloads return it with trailing slashes
 * removed. The overload with an out parameter adds a query naming the server's scheme, host and
 * port and the current locale, and reports the final URL's scheme and authority. GetApiUrl appends
 * /api to the start URL found through the string overload.
 */
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Linq;
using weldaVo.IWInterfaces;
using Microsoft.Win32;
using weldaVo.iwObjects.Common;
using System.Net.NetworkInformation;


namespace dalveMex
{
    public static class TrackerUrls
    {
        static readonly string CU_TRACKER_ROOT = @"Software\weldaVo\Work\10.0\Tracker";
        static readonly string TRACKER_START_URL = "{0}?from=outlook&dms={1}&desktop_filing=true&locale={2}";
        static readonly string TRACKER_API_URL = "{0}/api";

        public static string GetStartUrl(IWWeldaVoServer server)
        {
            string strStartUrl = string.Empty;
            string strServerBaseUrl = server?.RestHostUrl ?? string.Empty;
            // Trimming lets a base URL written with or without a trailing slash find the same
            // registry value name.
            strServerBaseUrl = strServerBaseUrl.TrimEnd('/');
            if (!string.IsNullOrEmpty(strServerBaseUrl))
            {
                // A missing Servers key or value yields an empty string, through the
                // null-conditional operator or the default, and that triggers the config fallback
                // below.
                strStartUrl = Registry.CurrentUser.OpenSubKey($@"{CU_TRACKER_ROOT}\Servers")?.GetValue(strServerBaseUrl, string.Empty) as string;
            }
            if (string.IsNullOrEmpty(strStartUrl))
            {
                strStartUrl = ConfigFileReader.TrackerUrl;
            }
            if(!string.IsNullOrEmpty(strStartUrl))
            {
                strStartUrl = strStartUrl.TrimEnd('/');
            }
            return strStartUrl;
        }

        public static string GetStartUrl(string serverBaseUrl)
        {
            // This overload does the same lookup from a raw URL. serverBaseUrl must not be null,
            // because TrimEnd is called on it directly.
            string strStartUrl = string.Empty;
            string strServerBaseUrl = serverBaseUrl;
            strServerBaseUrl = strServerBaseUrl.TrimEnd('/');
            if (!string.IsNullOrEmpty(strServerBaseUrl))
            {
                strStartUrl = Registry.CurrentUser.OpenSubKey($@"{CU_TRACKER_ROOT}\Servers")?.GetValue(strServerBaseUrl, string.Empty) as string;
            }
            if (string.IsNullOrEmpty(strStartUrl))
            {
                strStartUrl = ConfigFileReader.TrackerUrl;
            }
            if (!string.IsNullOrEmpty(strStartUrl))
            {
                strStartUrl = strStartUrl.TrimEnd('/');
            }
            return strStartUrl;
        }

        public static string GetStartUrl(IWWeldaVoServer server, out string domain)
        {
            string strStartUrl = GetStartUrl(server);
            domain = string.Empty;
            // This step is skipped when no start URL was found or the server has no RestHostUrl;
            // domain then stays empty and the start URL is returned unchanged.
            if (!string.IsNullOrEmpty(strStartUrl) && !string.IsNullOrEmpty(server?.RestHostUrl))
            {
                // The Uri constructor throws if RestHostUrl is relative while a start URL
                // was found from config.
                string strServerBaseUrl = server?.RestHostUrl ?? string.Empty;
                Uri serverBaseUri = new Uri(strServerBaseUrl.TrimEnd('/'));
                string strExternalUrl = string.Format("{0}://{1}{2}", serverBaseUri.Scheme, serverBaseUri.Host, serverBaseUri.IsDefaultPort ? "" : string.Format(":{0}", serverBaseUri.Port));
                strStartUrl = strStartUrl.TrimEnd('/');
                strStartUrl = string.Format(TRACKER_START_URL, strStartUrl, strExternalUrl, iwForms.Options.Locale);
                Uri url = new Uri(strStartUrl);
                // domain keeps only the scheme, host and port of the formatted URL, with no path
                // or query.
                domain = url?.GetLeftPart(UriPartial.Authority);
            }
            return strStartUrl;
        }

        public static string GetApiUrl(string serverUrl)
        {
            // When GetStartUrl finds no start URL, the result is just /api.
            return string.Format(TRACKER_API_URL, GetStartUrl(serverUrl));
        }        
    }
}
