using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The server's web pages that the document task panes show: the route of each pane button
    /// (with {0} for the document's id) and the base address of the pages on a server.
    /// </summary>
    public class CustomTaskPaneURLRetriever
    {
        private static readonly Dictionary<string, string> PaneRoutes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "weldaVo.DocActivities", "/work/web/documents/{0}/activities" },
            { "weldaVo.EditProfile", "/work/web/documents/{0}/profile" },
            { "weldaVo.Versions", "/work/web/documents/{0}/versions" },
            { "weldaVo.ManageDocument", "/work/web/documents/{0}/manage" },
            { "weldaVo.ClauseFinder", "/work/web/clauses" },
        };

        /// <summary>The buttons that show a web pane, without their numbered copies.</summary>
        public static IEnumerable<string> PaneButtons => PaneRoutes.Keys;

        private static string Button(string ribbonID) =>
            string.IsNullOrEmpty(ribbonID) ? null : PaneRoutes.Keys.FirstOrDefault(b => ribbonID.StartsWith(b, StringComparison.OrdinalIgnoreCase));

        public static bool IsPaneAvailableForButton(string ribbonID) => Button(ribbonID) != null;

        /// <summary>The route of the button's pane; empty for a button without one.</summary>
        public static string GetPaneURLForButton(string ribbonID)
        {
            string button = Button(ribbonID);
            return button == null ? string.Empty : PaneRoutes[button];
        }

        /// <summary>The route a pane's present address was made from, to be filled with another document's id.</summary>
        public static string GetPaneURLofExistingUrl(string url)
        {
            foreach (string route in PaneRoutes.Values)
            {
                string pattern = Regex.Escape(route).Replace(Regex.Escape("{0}"), "[^/?#]+") + "$";
                if (!string.IsNullOrEmpty(url) && Regex.IsMatch(url, pattern, RegexOptions.IgnoreCase))
                {
                    return route;
                }
            }
            return url;
        }

        /// <summary>The server's host, the base of the routes; empty without a server.</summary>
        public string DetermineBaseTaskPaneURL(string restHostUrl)
        {
            return string.IsNullOrEmpty(restHostUrl) ? string.Empty : restHostUrl.TrimEnd('/');
        }
    }
}
