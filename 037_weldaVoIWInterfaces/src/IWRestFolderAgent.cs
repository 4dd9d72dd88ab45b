/*
 * Declares REST calls that create, fetch and search folders and read their paths and security.
 * SearchWorkspaceFolders takes overflow by ref rather than out, so callers must initialise it
 * before the call.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>REST calls on folders.</summary>
    public interface IWRestFolderAgent
    {
        int LastReturnCode { get; }
        string ResponseAsJson { get; }
        IWFolder CreateDocumentFolder(IWObject parent, string name);
        IWFolder GetFolder(string database, string folderId);
        IWFolder[] GetFolderPath(IWObject folder);
        IWSecurity GetFolderSecurity(IWFolder folder);
        IWFolder[] SearchFolders(string database, IWRestQuery query, out bool overflow);
        IWFolder[] SearchWorkspaceFolders(string database, string workspaceId, int limit, ref bool overflow);
    }
}
