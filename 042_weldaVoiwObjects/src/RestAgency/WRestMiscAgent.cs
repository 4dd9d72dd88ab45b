using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Clients (the custom1 or custom29 table), the other custom lookup tables and the document types.</summary>
    public class WRestMiscAgent : WRestAgent, IWRestMiscAgent
    {
        public WRestMiscAgent(IWWeldaVoServer server)
            : base(server)
        {
        }

        public IWAppType[] GetDocumentTypes(string database, IWRestQuery query) =>
            Items(Get(LibraryUrl(database) + "types", query)).Select(t => (IWAppType)new WAppType { ID = (string)t["id"], Description = (string)t["description"] }).ToArray();

        /// <summary>The clients of the table that the user's recent activity used, in the filtered libraries (else the preferred one).</summary>
        public IWObject[] GetRecentClients(string customTable, Dictionary<string, string[]> filters)
        {
            string[] libraries = filters != null && filters.TryGetValue("libraries", out string[] selected) && selected.Length > 0 ? selected : new[] { PreferredDatabase };
            return libraries.SelectMany(library => Items(Get($"{LibraryUrl(library)}{customTable}/recent")).Select(c => ToClient(library, c))).ToArray();
        }

        /// <summary>Clients whose alias or description starts with the query; the one client when the query names an "alias".</summary>
        public IWObject[] SearchClients(string database, string customTable, IWRestQuery query, out bool overflow)
        {
            JObject answer;
            if (query != null && query.ContainsKey("alias"))
            {
                answer = Get($"{LibraryUrl(database)}customs/{Escape(customTable)}", query);
                answer = answer?["data"] is JObject entry ? new JObject { ["data"] = new JArray(entry) } : null;
            }
            else
            {
                answer = Get($"{LibraryUrl(database)}customs/{Escape(customTable)}/search", query);
            }
            overflow = Overflow(answer, 0);
            return Items(answer).Select(c => ToClient(database ?? PreferredDatabase, c)).ToArray();
        }

        public IWCustomAttribute[] SearchCustoms(string database, string customTable, IWRestQuery query) =>
            Customs(Get($"{LibraryUrl(database)}customs/{Escape(customTable)}/search", query));

        private IWObject ToClient(string database, JObject entry) => new WClient
        {
            ID = (string)entry["id"],
            Database = database,
            ServerName = ServerName,
            Description = (string)entry["description"],
            Enabled = (bool?)entry["enabled"] ?? true,
            IsHipaa = (bool?)entry["hipaa"] ?? false
        };

        /// <summary>The entries of a custom-table answer, with their parent alias where the table has one.</summary>
        internal static IWCustomAttribute[] Customs(JObject answer) =>
            Items(answer).Select(e => (IWCustomAttribute)new WCustomAttribute
            {
                Name = (string)e["id"],
                Description = (string)e["description"],
                Enabled = (bool?)e["enabled"] ?? true,
                WSType = int.TryParse(((string)e["wstype"] ?? string.Empty).Replace("custom", string.Empty), out int number) ? (WCustomAttributType)number : 0,
                Parent = e["parent"] == null ? null : new WCustomAttribute { Name = (string)e["parent"] }
            }).ToArray();
    }
}
