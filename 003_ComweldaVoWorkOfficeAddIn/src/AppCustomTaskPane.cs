/*
 * Finds or creates the Office custom task pane for a ribbon button by mapping the button ID to a
 * localized title. GetPaneTitle supplies that title, and GetPane and GetOrCreatePane scan the
 * add-in's pane collection for a live pane carrying it. GetOrCreatePane also adds an empty pane
 * when none is found and sizes it through SetPaneLayout, so the title is the only link between a
 * button and its pane.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using weldaVo.Common.Properties;

namespace Com.weldaVo.WorkOfficeAddIn
{
    public static class AppCustomTaskPane
    {
        /// <summary>
        /// Pane titles keyed by ribbon ID; an ID missing here gets no pane from either lookup
        /// method.
        /// </summary>
        private static Dictionary<string, string> LookupTable = new Dictionary<string, string>()
        {
            { "weldaVo.SyncOffline",       LocalizableResources.CAPTION_SYNC_OFFLINE },
            { "weldaVo.EditLinksToFiles2", LocalizableResources.CAPTION_EDITLINKSTOFILES },
            { "weldaVo.AddinUpdatesInfo",  LocalizableResources.UPDATES_INSTALLED }
        };

        /// <summary>
        /// Unknown IDs yield an empty string, which both pane methods treat as "no pane".
        /// </summary>
        public static string GetPaneTitle(string ribbonID)
        {
            if (!LookupTable.ContainsKey(ribbonID))
                return string.Empty;

            return LookupTable[ribbonID];
        }

        /// <summary>
        /// Returns null for an empty ID, a null collection or an unmapped ID; otherwise returns the
        /// matching live pane or a newly added one.
        /// </summary>
        public static Microsoft.Office.Tools.CustomTaskPane GetOrCreatePane(string ribbonID, CustomTaskPaneCollection taskPanes)
        {
            if (string.IsNullOrEmpty(ribbonID) || taskPanes == null)
                return null;

            string strDesiredPaneTitle = GetPaneTitle(ribbonID);
            if (string.IsNullOrEmpty(strDesiredPaneTitle))
                return null;

            Microsoft.Office.Tools.CustomTaskPane ctp = null;

            // Get the already active one
            foreach (Microsoft.Office.Tools.CustomTaskPane pane in taskPanes)
            {
                try
                {
                    // A pane whose control is null or disposed is skipped, and any exception
                    // raised while reading a pane is ignored so the scan moves on.
                    if (pane.Control != null && !pane.Control.IsDisposed &&
                        pane.Title == strDesiredPaneTitle)
                    {
                        ctp = pane;
                        break;
                    }
                }
                catch
                {
                    // Ignore
                }
            }

            // If still don't have one, then create one
            if (ctp == null)
            {
                // The new pane hosts an empty UserControl and is titled so later scans find it by
                // title.
                ctp = taskPanes.Add(new UserControl(), strDesiredPaneTitle);

                // IDs with no layout branch, such as weldaVo.EditLinksToFiles2, keep the pane's
                // default docking and size.
                AppCustomTaskPane.SetPaneLayout(ribbonID, ctp);

                Log.Debug("Created " + ribbonID + " task pane");
            }

            return ctp;
        }

        /// <summary>
        /// Same scan as GetOrCreatePane but never adds a pane, so it returns null when none is
        /// open.
        /// </summary>
        public static Microsoft.Office.Tools.CustomTaskPane GetPane(string ribbonID, CustomTaskPaneCollection taskPanes)
        {
            if (string.IsNullOrEmpty(ribbonID) || taskPanes == null)
                return null;

            string strDesiredPaneTitle = GetPaneTitle(ribbonID);
            if (string.IsNullOrEmpty(strDesiredPaneTitle))
                return null;

            Microsoft.Office.Tools.CustomTaskPane ctp = null;

            // Get the already active one
            foreach (Microsoft.Office.Tools.CustomTaskPane pane in taskPanes)
            {
                try
                {
                    if (pane.Control != null && !pane.Control.IsDisposed &&
                        pane.Title == strDesiredPaneTitle)
                    {
                        ctp = pane;
                        break;
                    }
                }
                catch
                {
                    // Ignore
                }
            }
            return ctp;
        }

        public static void SetPaneLayout(string ribbonID, Microsoft.Office.Tools.CustomTaskPane pane)
        {
            // Scales for display size: 32-pixel icons give 1.0, 48-pixel icons give 1.5.
            float fRatio = (float)SystemInformation.IconSize.Height / 32;

            if (ribbonID == "weldaVo.SyncOffline")
            {
                pane.DockPosition           = MsoCTPDockPosition.msoCTPDockPositionLeft;
                pane.DockPositionRestrict   = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;
                // A quarter of the working area, e.g. 480 for a 1920-wide screen.
                pane.Width                  = SystemInformation.WorkingArea.Width / 4;
            }

            else if (ribbonID == "weldaVo.AddinUpdatesInfo")
            {
                pane.DockPosition           = MsoCTPDockPosition.msoCTPDockPositionTop;
                pane.DockPositionRestrict   = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                // 42 plus 35 scaled, e.g. 77 at ratio 1.0 and 94 at ratio 1.5 after truncation.
                pane.Height                 = (int)(42 + 35 * fRatio);
            }
        }
    }
}
