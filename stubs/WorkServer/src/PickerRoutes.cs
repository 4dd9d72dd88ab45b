// Part of the document-server stand-in (stubs/WorkServer): the routes of the picker's REST agency.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    /// <summary>
    /// The object model's REST agency (the file picker's data): document search with criteria,
    /// versions, security of documents, folders and workspaces, the class, sub-class and type
    /// lookups, group members, the users whose matters can be shown, per-user settings (grid
    /// columns, mailbox sync), workspace facets, mailbox-sync candidates and usage events.
    /// Lookup tables are the "customs" class, subclass (with parent) and type entries, joined
    /// with the values the documents use; groups are {id, full_name, members[]} and user_settings
    /// {user: {name: value}} in the state.
    /// </summary>
    public static class PickerRoutes
    {
        /// <summary>Fields compared whole (a comma list means any of them); other criteria match a part of the text.</summary>
        private static readonly Regex ExactFields = new Regex(@"^(document_number|version|author|operator|last_user|in_use_by|class|subclass|type|extension|has_attachment|is_checked_out|custom\d+)$");

        private static readonly Regex TextFields = new Regex(@"^(name|comments|subject|from|to|cc|bcc)$");

        private static readonly string[] AnywhereFields = { "name", "comments", "author", "subject", "custom1", "custom2" };

        public static void Register(Router router)
        {
            const string L = Router.Library;
            const string C = Router.Customer;
            router.Add("GET", L + "documents", SearchDocuments);
            router.Add("GET", L + "documents/{id}/versions", call =>
            {
                JObject doc = call.Store.Document(call.Library, call["id"]);
                call.List(call.Store.Versions((string)doc["database"], (long)doc["document_number"]).Reverse().Select(call.Store.DocumentView));
            });
            router.Add("GET", L + "documents/{id}/security", call => Security(call, call.Store.Document(call.Library, call["id"])));
            router.Add("GET", L + "folders/{id}/security", call => Security(call, call.Store.Container(call.Library, call["id"])));
            router.Add("GET", L + "workspaces/{id}/security", call => Security(call, call.Store.Container(call.Library, call["id"], "workspace")));
            router.Add("GET", L + "classes", call => Lookup(call, "class", null));
            router.Add("GET", L + "classes/{id}/subclasses", call => Lookup(call, "subclass", call["id"]));
            router.Add("GET", L + "types", call => Lookup(call, "type", null));
            router.Add("GET", L + "groups/{id}/members", GroupMembers);
            router.Add("GET", L + "users/{user}/my-matters/users", MattersUsers);
            router.Add("GET", C + "users/{user}/settings/{name}", UserSetting);
            router.Add("GET", C + "workspaces/facets", Facets);
            router.Add("GET", L + "email/mailbox-sync", MailboxSync);
            router.Add("POST", C + "analytics/events", call =>
            {
                var entry = (JObject)call.Json;
                entry["user"] = call.UserId;
                entry["date"] = Store.Now;
                call.Store.Array("analytics").Add(entry);
                call.Changed = true;
                call.Data(new JObject { ["tracked"] = entry["event"] });
            });
        }

        /// <summary>
        /// GET documents?name=&amp;author=&amp;custom1=…&amp;anywhere=&amp;container_id=&amp;include_tree=&amp;email_only=&amp;exclude_emails=:
        /// latest versions (every version when document_number is given) matching every criterion.
        /// </summary>
        private static void SearchDocuments(Call call)
        {
            var criteria = call.Query.AllKeys.Where(k => k != null && call.Q(k) != null && (ExactFields.IsMatch(k) || TextFields.IsMatch(k))).ToList();
            string anywhere = call.Q("anywhere") ?? call.Q("query");
            HashSet<string> scope = Scope(call);
            bool emailOnly = call.QBool("email_only"), noEmails = call.QBool("exclude_emails");
            var docs = (call.Q("document_number") != null ? call.Store.Items("documents") : call.Store.LatestDocuments()).Where(d =>
                string.Equals((string)d["database"], call.Library, StringComparison.OrdinalIgnoreCase)
                && (!emailOnly || (string)d["wstype"] == "email") && (!noEmails || (string)d["wstype"] != "email")
                && criteria.All(k => ExactFields.IsMatch(k)
                    ? call.Q(k).Split(',').Any(v => string.Equals(d[k]?.ToString(), v.Trim(), StringComparison.OrdinalIgnoreCase))
                    : Store.Matches(d[k], call.Q(k)))
                && (anywhere == null || AnywhereFields.Any(f => Store.Matches(d[f], anywhere)))
                && (scope == null || call.Store.ParentsOf(d).Any(scope.Contains)));
            call.List(docs.Select(call.Store.DocumentView));
        }

        /// <summary>The container_id and, unless include_tree=false, every container below it; null when no container is given.</summary>
        private static HashSet<string> Scope(Call call)
        {
            JObject top = call.Q("container_id") == null ? null : call.Store.Container(call.Library, call.Q("container_id"));
            if (top == null)
            {
                return null;
            }
            var scope = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { (string)top["id"] };
            var pending = new Queue<JObject>(new[] { top });
            while (pending.Count > 0 && call.Q("include_tree") != "false")
            {
                foreach (JObject child in call.Store.Children(pending.Dequeue()).Where(c => scope.Add((string)c["id"])))
                {
                    pending.Enqueue(child);
                }
            }
            return scope;
        }

        /// <summary>data {default_security, acl[] {id, type, name, access_level}} from the object's trustees.</summary>
        private static void Security(Call call, JObject item)
        {
            var acl = new JArray();
            foreach (string type in new[] { "user", "group" })
            {
                var trustees = (item["_" + type + "_trustees"] ?? item[type + "_trustees"]) as JArray ?? new JArray();
                foreach (JObject trustee in trustees.Children<JObject>())
                {
                    string id = (string)trustee["id"];
                    JObject record = type == "user" ? call.Store.FindUser(id) : Group(call, id);
                    acl.Add(new JObject
                    {
                        ["id"] = id,
                        ["type"] = type,
                        ["name"] = record?["full_name"] ?? id,
                        ["access_level"] = trustee["access_level"] ?? trustee["access"]
                    });
                }
            }
            call.Data(new JObject { ["default_security"] = item["default_security"] ?? "public", ["acl"] = acl });
        }

        private static JObject Group(Call call, string id)
        {
            return call.Store.Items("groups").FirstOrDefault(g => string.Equals((string)g["id"], id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// GET classes|types|classes/{id}/subclasses?query=: the table's entries and the values the
        /// library's documents use, whose id or description holds the query ("*" or none: all).
        /// </summary>
        private static void Lookup(Call call, string table, string parent)
        {
            string query = call.Q("query") == "*" ? null : call.Q("query");
            var entries = ((call.Store.Object("customs")[table] as JArray)?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                .Where(e => parent == null || string.Equals((string)e["parent"], parent, StringComparison.OrdinalIgnoreCase))
                .Select(Store.Public).ToList();
            var used = call.Store.LatestDocuments().Where(d => (string)d["database"] == call.Library && (parent == null || string.Equals((string)d["class"], parent, StringComparison.OrdinalIgnoreCase)))
                .Select(d => (string)d[table]).Where(v => !string.IsNullOrEmpty(v)).Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(v => !entries.Any(e => string.Equals((string)e["id"], v, StringComparison.OrdinalIgnoreCase)))
                .Select(v => new JObject { ["id"] = v, ["description"] = v, ["parent"] = parent });
            call.List(entries.Concat(used).Where(e => query == null || Store.Matches(e["id"], query) || Store.Matches(e["description"], query)));
        }

        private static void GroupMembers(Call call)
        {
            JObject group = Group(call, call["id"]) ?? throw ApiException.NotFound("group " + call["id"]);
            var members = (group["members"] as JArray ?? new JArray()).Select(m => call.Store.FindUser((string)m)).Where(u => u != null);
            call.List(members.Select(u => call.Store.UserView(u, call.Library)));
        }

        /// <summary>The other users with a My Matters list in this library, whose matters the user can show as tabs.</summary>
        private static void MattersUsers(Call call)
        {
            var users = call.Store.Object("matters").Properties()
                .Where(p => !string.Equals(p.Name, call["user"], StringComparison.OrdinalIgnoreCase)
                    && (p.Value as JArray ?? new JArray()).Any(id => string.Equals(call.Store.TryContainer(null, (string)id)?["database"]?.ToString(), call.Library, StringComparison.OrdinalIgnoreCase)))
                .Select(p => call.Store.FindUser(p.Name)).Where(u => u != null);
            call.List(users.Select(u => call.Store.UserView(u, call.Library)));
        }

        /// <summary>GET users/{user|me}/settings/{name}: the value saved for the user, e.g. grid_columns {document: [fields], …} or mailbox_sync.</summary>
        private static void UserSetting(Call call)
        {
            string user = call["user"] == "me" ? call.UserId : call.Store.FindUser(call["user"])?["id"]?.ToString() ?? call["user"];
            JToken value = call.Store.Object("user_settings")[user]?[call["name"]] ?? throw ApiException.NotFound($"setting {call["name"]} of {user}");
            call.Data(value);
        }

        /// <summary>GET workspaces/facets?libraries=&amp;fields=custom1,custom2: per field, the values the workspaces use with their count, most used first.</summary>
        private static void Facets(Call call)
        {
            var libraries = call.QList("libraries");
            var workspaces = call.Store.Items("containers").Where(c => (string)c["wstype"] == "workspace" && (libraries == null || libraries.Contains((string)c["database"]))).ToList();
            var data = new JObject();
            foreach (string field in call.QList("fields") ?? new HashSet<string>())
            {
                var table = call.Store.Object("customs")[field] as JArray;
                data[field] = new JArray(workspaces.Where(w => !string.IsNullOrEmpty((string)w[field])).GroupBy(w => (string)w[field], StringComparer.OrdinalIgnoreCase)
                    .OrderByDescending(g => g.Count())
                    .Select(g => new JObject
                    {
                        ["id"] = g.Key,
                        ["description"] = table?.Children<JObject>().FirstOrDefault(e => string.Equals((string)e["id"], g.Key, StringComparison.OrdinalIgnoreCase))?["description"] ?? g.Key,
                        ["count"] = g.Count()
                    }));
            }
            call.Data(data);
        }

        /// <summary>GET email/mailbox-sync?mailbox=&amp;after=&amp;before=: filed e-mails sent to or copied to the mailbox in the period, oldest first.</summary>
        private static void MailboxSync(Call call)
        {
            string mailbox = call.Q("mailbox") ?? throw ApiException.BadRequest("a mailbox is expected");
            DateTime after = DateTime.TryParse(call.Q("after"), out DateTime a) ? a.ToUniversalTime() : DateTime.MinValue;
            DateTime before = DateTime.TryParse(call.Q("before"), out DateTime b) ? b.ToUniversalTime() : DateTime.MaxValue;
            var emails = call.Store.LatestDocuments().Where(d => (string)d["database"] == call.Library && (string)d["wstype"] == "email"
                && (Store.Matches(d["to"], mailbox) || Store.Matches(d["cc"], mailbox)))
                .Select(d => new { Doc = d, Sent = (DateTime?)d["sent_date"] ?? (DateTime)d["create_date"] })
                .Where(e => e.Sent > after && e.Sent <= before).OrderBy(e => e.Sent);
            call.List(emails.Select(e => call.Store.DocumentView(e.Doc)));
        }
    }
}
