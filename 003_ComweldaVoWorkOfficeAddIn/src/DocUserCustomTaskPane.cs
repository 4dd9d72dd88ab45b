using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo;
using weldaVo.Utilities;
using Microsoft.Office.Tools;
using Microsoft.Office.Core;
using weldaVo.Common.Properties;
using IwAddinExtension = Com.weldaVo.iwAddinExtension;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Holds the dock and size of document-level panes, keyed by ribbon ID.
    /// </summary>
    public static class DocUserCustomTaskPane
    {
        #region Table

        // Here is the place where we map setting of pane to each ribbon button clicked
        // Tuple<string, bool, int>..
        // Item1: Title of the pane
        // Item2: Dock to right when true, otherwise to top
        // Item3: Width when Item2 is true otherwise height
        private static Dictionary<string, Tuple<string, bool, int>> LookupTable = new Dictionary<string, Tuple<string, bool, int>>()
        {
            { "weldaVo.EditLinksToFiles",    new Tuple<string, bool, int>(LocalizableResources.CAPTION_EDITLINKSTOFILES, true, 445)},
            { "weldaVo.EditLinksToFiles2",   new Tuple<string, bool, int>(LocalizableResources.CAPTION_EDITLINKSTOFILES, true, 347)},
            { "weldaVo.LinksToFilesBanner",  new Tuple<string, bool, int>(LocalizableResources.CAPTION_LINKSTOFILES_BANNER, false, 35+7)},
        };

        #endregion

        public static bool IsPaneAvailableForButton(string ribbonID)
        {
            return LookupTable.ContainsKey(ribbonID);
        }

        /// <summary>
        /// Get Pane Title according to ribbon id
        /// </summary>
        /// <param name="ribbonID"></param>
        /// <returns></returns>
        public static string GetPaneTitle(string ribbonID)
        {
            // Unknown IDs fall back to the general label instead of an empty string. The title
            // therefore cannot show whether a button is supported; use IsPaneAvailableForButton
            // for that.
            if (!LookupTable.ContainsKey(ribbonID))
                return LocalizableResources.weldaVoLabel;

            return LookupTable[ribbonID].Item1;
        }

        public static void SetPaneLayout(string ribbonID, Microsoft.Office.Tools.CustomTaskPane pane)
        {
            // Call IsPaneAvailableForButton first, because an ID missing from the table throws
            // here.
            if (!LookupTable.ContainsKey(ribbonID))
                throw new ArgumentOutOfRangeException(nameof(ribbonID));

            float fRatio = (float)SystemInformation.IconSize.Height / 32;
            var value = LookupTable[ribbonID];
            if (value.Item2)
            {
                pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                pane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;
                // An Item3 of 0 means a quarter of the working-area width. Any other value is
                // scaled, so 347 at ratio 1.5 gives 520.
                pane.Width = value.Item3 == 0 ? SystemInformation.WorkingArea.Width / 4 : (int)(value.Item3 * fRatio);
            }
            else
            {
                pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionTop;
                pane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                // The banner's 42 plus 35 gives 77 at ratio 1.0, and 115.5 truncated to 115 at
                // ratio 1.5.
                pane.Height = (int)((value.Item3 + 35) * fRatio);
            }
        }
    }
}
