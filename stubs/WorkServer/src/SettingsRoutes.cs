// Part of the document-server stand-in (stubs/WorkServer): libraries, configuration, settings and lookup-table routes.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    /// <summary>
    /// Libraries, the customer's configuration values (with where the share service is), configuration and setting files (listed
    /// with absolute download uris), form field lists, captions and the custom lookup tables
    /// (custom1…custom30, with parent entries for custom2 and custom30).
    /// </summary>
    public static class SettingsRoutes
    {
        public static void Register(Router router)
        {
            const string L = Router.Library;
            const string C = Router.Customer;
            router.Add("GET", C + "libraries", call => call.List(call.Store.Items("libraries").Select(l =>
            {
                var view = Store.Public(l);
                view["alias"] = l["id"];
                return view;
            })));
            router.Add("GET", C + "system/config", call =>
            {
                // The share service's address (im.share.url) is this stand-in's own unless the seed names another.
                var config = (JObject)call.Store.Object("config").DeepClone();
                config["im.share.url"] = config["im.share.url"] ?? call.Url(ShareRoutes.Api);
                call.Data(config);
            });
            router.Add("GET", L + "config/{app}/files", call => FileList(call, "config_files", "app", call["app"], call.LibraryUrl(call.Library) + "config/"));
            router.Add("GET", L + "config/{app}/{file}", call => FileContent(call, "config_files", "app", call["app"]));
            string settingsUrl = C.Replace("{customer}", router.Store.CustomerId) + "settings/";
            router.Add("GET", C + "settings", call => FileList(call, "setting_files", "category", null, call.Url(settingsUrl)));
            router.Add("GET", C + "settings/{category}", call => FileList(call, "setting_files", "category", call["category"], call.Url(settingsUrl)));
            router.Add("GET", C + "settings/{category}/{file}", call => FileContent(call, "setting_files", "category", call["category"]));
            router.Add("GET", L + "forms/visible-fields", call => call.Data(call.Store.Object("forms")["visible_fields"]?[call.Q("form_type") ?? string.Empty] ?? new JArray()));
            router.Add("GET", L + "forms/edit_document", call => call.Data(call.Store.Object("forms")["edit_document"] ?? new JArray()));
            router.Add("GET", L + "captions", Captions);
            router.Add("GET", L + "customs/{table}", call =>
                call.Data(Entry(call, call["table"], call.Q("alias")) ?? throw ApiException.NotFound($"{call["table"]} entry {call.Q("alias")}")));
            router.Add("GET", L + "customs/{table}/search", Search);
            router.Add("GET", L + "custom1/{parent}/custom2/{child}", call => Child(call, "custom2"));
            router.Add("GET", L + "custom29/{parent}/custom30/{child}", call => Child(call, "custom30"));
            router.Add("GET", L + "custom1/recent", call => Recent(call, "custom1"));
            router.Add("GET", L + "custom29/recent", call => Recent(call, "custom29"));
        }

        /// <summary>data[] {filename, extension, uri, lastupdated, type, category|app} of one group (or all when group is null).</summary>
        private static void FileList(Call call, string key, string groupKey, string group, string baseUri)
        {
            var files = call.Store.Items(key).Where(f => (group == null || string.Equals((string)f[groupKey], group, StringComparison.OrdinalIgnoreCase))
                && (call.Library == null || f["library"] == null || (string)f["library"] == call.Library));
            call.List(files.Select(f =>
            {
                var view = Store.Public(f);
                view["uri"] = $"{baseUri}{Uri.EscapeDataString((string)f[groupKey])}/{Uri.EscapeDataString($"{f["filename"]}.{f["extension"]}")}";
                return view;
            }));
        }

        private static void FileContent(Call call, string key, string groupKey, string group)
        {
            var file = call.Store.Items(key).FirstOrDefault(f => string.Equals((string)f[groupKey], group, StringComparison.OrdinalIgnoreCase)
                && string.Equals($"{f["filename"]}.{f["extension"]}", call["file"], StringComparison.OrdinalIgnoreCase))
                ?? throw ApiException.NotFound("file " + call["file"]);
            call.Bytes(call.Store.ReadContent(file), "application/octet-stream", call["file"]);
        }

        /// <summary>GET captions?alias=a,b&amp;preferred_locale=n: one caption per alias, in the preferred locale when there is one.</summary>
        private static void Captions(Call call)
        {
            var aliases = call.QList("alias");
            string locale = call.Q("preferred_locale") ?? call.Q("locale");
            var captions = call.Store.Items("captions").Where(c => aliases == null || aliases.Contains((string)c["id"]))
                .GroupBy(c => (string)c["id"])
                .Select(g => g.FirstOrDefault(c => (string)c["locale"] == locale) ?? g.First());
            call.List(captions.Select(Store.Public));
        }

        private static JObject View(string table, JObject entry)
        {
            var view = Store.Public(entry);
            view["wstype"] = table;
            view["enabled"] = entry["enabled"] ?? true;
            return view;
        }

        private static JObject Entry(Call call, string table, string alias, string parent = null)
        {
            var entry = (call.Store.Object("customs")[table] as JArray)?.Children<JObject>()
                .FirstOrDefault(e => string.Equals((string)e["id"], alias, StringComparison.OrdinalIgnoreCase)
                    && (parent == null || string.Equals((string)e["parent"], parent, StringComparison.OrdinalIgnoreCase)));
            return entry == null ? null : View(table, entry);
        }

        private static void Child(Call call, string table)
        {
            call.Data(Entry(call, table, call["child"], call["parent"]) ?? throw ApiException.NotFound($"{table} entry {call["child"]} under {call["parent"]}"));
        }

        /// <summary>GET customs/{table}/search?query=&amp;query_match_type=starts_with|contains&amp;parent_alias=</summary>
        private static void Search(Call call)
        {
            string query = call.Q("query") ?? string.Empty;
            bool startsWith = call.Q("query_match_type") != "contains";
            string parent = call.Q("parent_alias");
            string table = call["table"];
            Func<JToken, bool> match = t => t != null && (startsWith
                ? t.ToString().StartsWith(query, StringComparison.OrdinalIgnoreCase)
                : t.ToString().IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
            var entries = ((call.Store.Object("customs")[table] as JArray)?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                .Where(e => (parent == null || string.Equals((string)e["parent"], parent, StringComparison.OrdinalIgnoreCase)) && (match(e["id"]) || match(e["description"])));
            call.List(entries.Select(e => View(table, e)));
        }

        /// <summary>Entries of custom1 or custom29 used on documents in the caller's recent activity.</summary>
        private static void Recent(Call call, string table)
        {
            var entries = call.Store.History(call.User, call.QInt("since_days", 0))
                .Select(h => (string)h["wstype"] == "document" || (string)h["wstype"] == "email"
                    ? call.Store.TryDocument(null, (string)h["object_id"]) : call.Store.TryContainer(null, (string)h["object_id"]))
                .Where(item => item != null && (string)item["database"] == call.Library)
                .Select(item => (string)item[table]).Where(v => !string.IsNullOrEmpty(v)).Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(alias => Entry(call, table, alias)).Where(e => e != null);
            call.List(entries);
        }
    }
}
