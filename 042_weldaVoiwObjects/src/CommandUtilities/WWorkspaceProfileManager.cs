using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// The profile record of a workspace's local folder (the folder that WDocumentManager gives
    /// the workspace's documents): the workspace's JSON in the folder's desktop.ini, section
    /// "workspace", key "prf".
    /// </summary>
    public static class WWorkspaceProfileManager
    {
        private const string Section = "workspace";

        /// <summary>The workspace whose local folder this is; null for a folder without a record.</summary>
        public static IWWorkspace GetWWorkspaceFromPath(string folderPath)
        {
            string text = Directory.Exists(folderPath) ? WDesktopInweldaVor.ReadAlternateStream(folderPath, Section)?.ToString() : null;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            try
            {
                return new WWorkspace(text, null) { ServerName = (string)JObject.Parse(text)["server"] };
            }
            catch (JsonException ex)
            {
                Log.Warn($"unreadable workspace record in {folderPath}: {ex.Message}");
                return null;
            }
        }

        /// <summary>Gives the local folder of the document's workspace its record, when the file is written there first.</summary>
        internal static void WriteContainerProfile(IWDocument wDoc, string filePath)
        {
            IWWorkspace workspace = wDoc.Workspace;
            string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (workspace != null && string.Equals(folder, WDocumentManager.GetDocumentFullPath(workspace, null, false, true), StringComparison.OrdinalIgnoreCase)
                && GetWWorkspaceFromPath(folder) == null)
            {
                JObject json = WDocProfileManager.ProfileJson(workspace);
                json["server"] = workspace.ServerName;
                WDesktopInweldaVor.WriteAlternateStream(folder, Section, json.ToString(Formatting.None));
            }
        }
    }
}
