using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Builds object-model objects from the server's JSON and reads document ids. It lives in
    /// the object-model library so that the REST client can use it; other members of the
    /// command utilities may be added as further parts of this class.
    /// </summary>
    public static partial class WDocProfileManager
    {
        /// <summary>A document (or e-mail) from its JSON; null for empty text.</summary>
        public static IWDocument CreateDocumentObjectFromJToken(string json, string serverUrl)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            return (string)JObject.Parse(json)["wstype"] == "email" ? new WEmail(json, serverUrl) : new WDocument(json, serverUrl);
        }

        /// <summary>A workspace from its JSON; null for empty text.</summary>
        public static IWWorkspace CreateWorkspaceObjectFromJToken(string json, string serverUrl)
        {
            return string.IsNullOrWhiteSpace(json) ? null : new WWorkspace(json, serverUrl);
        }

        public static IWWorkspace CreateWorkspaceObjectFromJToken(JToken json, string serverUrl)
        {
            return CreateWorkspaceObjectFromJToken(json?.ToString(), serverUrl);
        }

        /// <summary>The object a list item describes, by its "wstype"; null for an empty item.</summary>
        public static IWObject CreateWObjectFromJToken(JToken item, string serverUrl)
        {
            if (item == null || !item.HasValues)
            {
                return null;
            }
            string json = item.ToString();
            switch ((string)item["wstype"])
            {
                case "document":
                case "email":
                    return CreateDocumentObjectFromJToken(json, serverUrl);
                case "workspace":
                    return new WWorkspace(json, serverUrl);
                case "folder_shortcut":
                case "workspace_shortcut":
                    return new WFolderShortcut(json, serverUrl);
                default:
                    return new WFolder(json, serverUrl);
            }
        }

        /// <summary>
        /// Splits a document id: "DB!123.4" gives "DB" with number 123 and version 4; a part
        /// that is missing gives 0.
        /// </summary>
        public static string GetDBNumVerFromID(string id, out long docNum, out long version)
        {
            docNum = 0;
            version = 0;
            string database = WIDManager.DatabaseOf(id);
            string rest = database == null ? id ?? string.Empty : id.Substring(database.Length + 1);
            string[] parts = rest.Split('.');
            long.TryParse(parts[0], out docNum);
            if (parts.Length > 1)
            {
                long.TryParse(parts[1], out version);
            }
            return database;
        }
    }
}
