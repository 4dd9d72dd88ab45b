using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Workspaces and browsing: a workspace's properties (through the server's REST client),
    /// security and children, a folder's or category's children, favourites, matters, recent
    /// folders and workspaces, the workspace search and its facets.
    /// </summary>
    public class WRestWorkspaceAgent : WRestAgent, IWRestWorkspaceAgent
    {
        public WRestWorkspaceAgent(IWWeldaVoServer server)
            : base(server)
        {
        }

        public IWWorkspace GetWorkspaceProperties(IWObject workspace)
        {
            string json = null;
            int result = Server.RestService.GetWorkspace(new WObject(DatabaseOf(workspace), workspace.ID), out IWWorkspace properties, ref json);
            Record(result, json, properties != null);
            return Stamp(properties);
        }

        public IWSecurity GetWorkspaceSecurity(IWWorkspace workspace) =>
            ToSecurity(Get($"{LibraryUrl(DatabaseOf(workspace))}workspaces/{Escape(workspace.ID)}/security"));

        /// <summary>The folders and documents directly in a workspace, at most limit.</summary>
        public IWObject[] GetWorkspaceChildren(string database, string workspaceId, int limit, out bool overflow)
        {
            JObject answer = Get($"{LibraryUrl(database)}workspaces/{Escape(workspaceId)}/children", Limited(new WRestQuery(), limit));
            overflow = Overflow(answer, limit);
            return ToObjects<IWObject>(answer);
        }

        /// <summary>The sub-folders, then the documents, of a folder, filtered and at most limit.</summary>
        public IWObject[] GetFolderChildren(string database, string folderId, Dictionary<string, object> filters, int limit, out bool overflow, List<string> profileFields, List<string> types)
        {
            JObject answer = Get($"{LibraryUrl(database)}folders/{Escape(folderId)}/children", Limited(Query(filters), limit));
            overflow = Overflow(answer, limit);
            return ToObjects<IWObject>(answer);
        }

        /// <summary>The items of a category folder (the picker passes the user before the category).</summary>
        public IWObject[] GetCategoryChildren(string database, string userId, string categoryId, IWRestQuery query) =>
            ToObjects<IWObject>(Get($"{LibraryUrl(database)}folders/{Escape(categoryId)}/children", query));

        public IWObject[] GetMyFavorites(string database, Dictionary<string, string[]> filters) =>
            ToObjects<IWObject>(Get(LibraryUrl(database) + "my-favorites/children", Query(filters)));

        public IWObject[] GetMyFavoritesCategoryChildren(string database, string categoryId) => GetCategoryChildren(database, null, categoryId, null);

        public IWObject[] GetMyMatters(string database, string userId, IWRestQuery query) =>
            ToObjects<IWObject>(Get($"{LibraryUrl(database)}users/{Escape(string.IsNullOrEmpty(userId) ? Server.LoginUserID : userId)}/my-matters/children", query));

        /// <summary>The folders of the user's recent activity (the picker passes its folder type first; the server keeps one list).</summary>
        public IWObject[] GetRecentFolders(int folderType, IWRestQuery query) =>
            ToObjects<IWObject>(Get(CustomerUrl + "recent-folders", query));

        public IWWorkspace[] GetRecentWorkspaces(string userId, Dictionary<string, string[]> filters) =>
            ToObjects<IWWorkspace>(Get(CustomerUrl + "recent-workspaces", Query(filters)));

        public IWObject[] SearchWorkspaces(bool cloud, IWRestQuery query, int limit, out bool overflow)
        {
            JObject answer = Get(CustomerUrl + "workspaces", Limited(Query(query), limit));
            overflow = Overflow(answer, limit);
            return ToObjects<IWObject>(answer);
        }

        public IWObject[] SearchWorkspaces(Dictionary<string, object> filters, List<string> profileFields, bool cloud, int limit, out bool overflow) =>
            SearchWorkspaces(cloud, Query(filters), limit, out overflow);

        /// <summary>The client (custom1) and matter (custom2) values of the libraries' workspaces.</summary>
        public IWWorkspaceFacets GetWorkSpaceFacets(string[] databases, string[] fields)
        {
            JObject answer = Get(CustomerUrl + "workspaces/facets", new WRestQuery().Add("libraries", string.Join(",", databases ?? new string[0])).Add("fields", string.Join(",", fields ?? new string[0])));
            if (!(answer?["data"] is JObject data))
            {
                return null;
            }
            WorkSpaceFacets[] Facets(string field) => (data[field] as JArray ?? new JArray()).Select(f => new WorkSpaceFacets { Id = (string)f["id"], Description = (string)f["description"] }).ToArray();
            return new WWorkspaceFacets { Clients = Facets("custom1"), Matters = Facets("custom2") };
        }
    }
}
