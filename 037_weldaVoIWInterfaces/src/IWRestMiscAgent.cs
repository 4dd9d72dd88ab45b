/*
 * Declares REST calls on document types, clients and custom lookup tables. Client and custom
 * searches take a customTable name plus a query, and only SearchClients reports truncation,
 * through an out overflow flag.
 */
using System.Collections.Generic;

namespace weldaVo.IWInterfaces
{
    /// <summary>REST calls on clients, document types and lookup tables.</summary>
    public interface IWRestMiscAgent
    {
        string ResponseAsJson { get; }
        IWAppType[] GetDocumentTypes(string database, IWRestQuery query);
        IWObject[] GetRecentClients(string userId, Dictionary<string, string[]> filters);
        IWObject[] SearchClients(string database, string customTable, IWRestQuery query, out bool overflow);
        IWCustomAttribute[] SearchCustoms(string database, string customTable, IWRestQuery query);
    }
}
