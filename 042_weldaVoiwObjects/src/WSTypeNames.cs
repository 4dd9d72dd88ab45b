/*
 * Maps the text the server sends in its "wstype" field to the WSTypes value for that kind of
 * object, falling back to an unknown type.
 */
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The object types the server names in its "wstype" field.</summary>
    internal static class WSTypeNames
    {
        public static WSTypes Parse(string wstype)
        {
            // Matching is exact and case-sensitive, so "Folder" does not match "folder".
            switch (wstype)
            {
                case "folder":
                    return WSTypes.WST_FOLDER;
                case "workspace":
                    return WSTypes.WST_WORKSPACE;
                case "folder_shortcut":
                    return WSTypes.WST_FOLDER_SHORTCUT;
                case "workspace_shortcut":
                    return WSTypes.WST_WORKSPACE_SHORTCUT;
                case "documentSearchFolder":
                    return WSTypes.WST_DOCUMENTSEARCH_FOLDER;
                case "tab":
                    return WSTypes.WST_TAB;
                case "email":
                    return WSTypes.WST_Email;
                case "document":
                    return WSTypes.WSTypes_Document;
                // Any other text, null included, gives WST_UNKNOWN instead of throwing, so
                // unrecognized types come through as that value.
                default:
                    return WSTypes.WST_UNKNOWN;
            }
        }
    }
}
