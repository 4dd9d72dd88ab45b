/*
 * Declares REST calls that browse and search workspaces, folders, favorites and recent items. Most
 * of them return the general IWObject type. Filters come in two shapes: string-to-string-array and
 * string-to-object dictionaries. Most calls with a limit also report truncation through an out
 * overflow flag. GetRecentFolders does not.
 */
using System.Collections.Generic;

namespace weldaVo.IWInterfaces
{
    /// <summary>REST calls on workspaces, favorites and recent items.</summary>
    public interface IWRestWorkspaceAgent
    {
        string ResponseAsJson { get; }
        IWObject[] GetCategoryChildren(string database, string userId, string categoryId, IWRestQuery query);
        /// <summary>
        /// profileFields narrows the returned fields and types restricts the child kinds. Both are
        /// passed with the object-valued filters, and overflow must be assigned before returning.
        /// </summary>
        IWObject[] GetFolderChildren(string database, string folderId, Dictionary<string, object> filters, int limit, out bool overflow, List<string> profileFields, List<string> types);
        IWObject[] GetMyFavorites(string database, Dictionary<string, string[]> filters);
        IWObject[] GetMyFavoritesCategoryChildren(string database, string categoryId);
        IWObject[] GetMyMatters(string database, string userId, IWRestQuery query);
        IWObject[] GetRecentFolders(int limit, IWRestQuery query);
        IWWorkspace[] GetRecentWorkspaces(string userId, Dictionary<string, string[]> filters);
        /// <summary>
        /// Takes arrays of databases and fields, so a single call answers client and matter facets
        /// across several databases.
        /// </summary>
        IWWorkspaceFacets GetWorkSpaceFacets(string[] databases, string[] fields);
        IWObject[] GetWorkspaceChildren(string database, string workspaceId, int limit, out bool overflow);
        IWWorkspace GetWorkspaceProperties(IWObject workspace);
        IWSecurity GetWorkspaceSecurity(IWWorkspace workspace);
        IWObject[] SearchWorkspaces(bool cloud, IWRestQuery query, int limit, out bool overflow);
        /// <summary>
        /// An overload of the query-based search that takes object-valued filters and profile
        /// fields instead. Both forms take the cloud flag, a limit and an out overflow.
        /// </summary>
        IWObject[] SearchWorkspaces(Dictionary<string, object> filters, List<string> profileFields, bool cloud, int limit, out bool overflow);
    }
}
