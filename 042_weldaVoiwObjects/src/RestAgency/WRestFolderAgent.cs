using System.Linq;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Folders: one folder (through the server's REST client), its path and security, new folders and the folder searches.</summary>
    public class WRestFolderAgent : WRestAgent, IWRestFolderAgent
    {
        public WRestFolderAgent(IWWeldaVoServer server)
            : base(server)
        {
        }

        public IWFolder GetFolder(string database, string folderId)
        {
            string json = null;
            int result = Server.RestService.GetDmsFolder(new WObject(database, folderId), null, out IWFolder folder, ref json);
            Record(result, json, folder != null);
            if (folder is WFolder known && string.IsNullOrEmpty(known.FullPath))
            {
                // FullPath is the names on its path, "Workspace\Folder".
                known.FullPath = string.Join("\\", GetFolderPath(known)?.Select(f => f.Name) ?? Enumerable.Empty<string>());
            }
            return Stamp(folder);
        }

        /// <summary>The folder's chain from its workspace (or top folder) down to itself.</summary>
        public IWFolder[] GetFolderPath(IWObject folder) =>
            ToObjects<IWFolder>(Get($"{LibraryUrl(DatabaseOf(folder))}folders/{Escape(folder.ID)}/path"));

        public IWSecurity GetFolderSecurity(IWFolder folder) =>
            ToSecurity(Get($"{LibraryUrl(DatabaseOf(folder))}folders/{Escape(folder.ID)}/security"));

        /// <summary>A new folder in a workspace or folder; null (with the server's refusal in LastRequestException) when it was not made.</summary>
        public IWFolder CreateDocumentFolder(IWObject parent, string name)
        {
            bool workspace = parent is IWWorkspace || parent.ObjectType == WSTypes.WST_WORKSPACE;
            string url = $"{LibraryUrl(DatabaseOf(parent))}{(workspace ? "workspaces" : "folders")}/{Escape(parent.ID)}/{(workspace ? "folders" : "subfolders")}";
            JObject answer = Send("POST", url, null, new JObject { ["name"] = name });
            return answer?["data"] is JObject data ? ToObject(data) as IWFolder : null;
        }

        /// <summary>Folders matching the query (name, anywhere, email, …) in a library, or in the libraries the query names.</summary>
        public IWFolder[] SearchFolders(string database, IWRestQuery query, out bool overflow)
        {
            JObject answer = Get((string.IsNullOrEmpty(database) ? CustomerUrl : LibraryUrl(database)) + "folders", query);
            overflow = Overflow(answer, 0);
            return ToObjects<IWFolder>(answer);
        }

        /// <summary>The folders directly in a workspace, at most limit.</summary>
        public IWFolder[] SearchWorkspaceFolders(string database, string workspaceId, int limit, ref bool overflow)
        {
            JObject answer = Get($"{LibraryUrl(database)}workspaces/{Escape(workspaceId)}/children", Limited(new WRestQuery(), limit).Add("exclude_docs", "true"));
            overflow = Overflow(answer, limit);
            return ToObjects<IWFolder>(answer);
        }
    }
}
