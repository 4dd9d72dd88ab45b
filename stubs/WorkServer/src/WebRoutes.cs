// Part of the document-server stand-in (stubs/WorkServer): the web pages of a document that the
// Office add-ins' task panes show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    /// <summary>
    /// The document pages under <c>work/web/</c> (the routes the add-in's panes open): profile
    /// (and manage), versions, and activities (the timeline), each a plain HTML page with the
    /// document's name as its heading and a table from the store.
    /// </summary>
    public static class WebRoutes
    {
        private static readonly string[] VersionColumns = { "id", "version", "name", "author", "last_user", "edit_date", "is_checked_out", "in_use_by", "comment" };

        private static readonly string[] ActivityColumns = { "date", "user", "activity", "object_id", "application", "comments" };

        public static void Register(Router router)
        {
            const string D = "work/web/documents/{id}/";
            router.Add("GET", D + "profile", call => Page(call, "Profile", (doc, view) => Fields(view)));
            router.Add("GET", D + "manage", call => Page(call, "Profile", (doc, view) => Fields(view)));
            router.Add("GET", D + "versions", call => Page(call, "Versions", (doc, view) =>
                Table(VersionColumns, call.Store.Versions((string)doc["database"], (long)doc["document_number"]).Select(call.Store.DocumentView))));
            router.Add("GET", D + "activities", call => Page(call, "Activities", (doc, view) =>
                Table(ActivityColumns, call.Store.Items("history").Where(h => IsOf(h, doc)).Reverse())));
        }

        /// <summary>Whether a history entry is about one of the document's versions.</summary>
        private static bool IsOf(JObject entry, JObject doc) =>
            ((string)entry["wstype"] == "document" || (string)entry["wstype"] == "email")
            && Store.ParseDocumentId((string)entry["object_id"], null, out string library, out long number, out _)
            && number == (long)doc["document_number"] && string.Equals(library, (string)doc["database"], StringComparison.OrdinalIgnoreCase);

        private static void Page(Call call, string title, Func<JObject, JObject, string> body)
        {
            JObject doc = call.Store.Document(null, call["id"]);
            JObject view = call.Store.DocumentView(doc);
            string name = Encode(view["name"]);
            string html = $"<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{name} - {title}</title></head>\n"
                + $"<body><h1>{name}</h1><h2>{title}: {Encode(view["id"])}</h2>\n{body(doc, view)}</body></html>\n";
            call.Bytes(Encoding.UTF8.GetBytes(html), "text/html; charset=utf-8", null);
        }

        private static string Fields(JObject view) =>
            "<table>\n" + string.Concat(view.Properties().Select(p => $"<tr><th>{Encode(p.Name)}</th><td>{Encode(p.Value)}</td></tr>\n")) + "</table>\n";

        private static string Table(string[] columns, IEnumerable<JObject> rows) =>
            "<table>\n<tr>" + string.Concat(columns.Select(c => $"<th>{c}</th>")) + "</tr>\n"
            + string.Concat(rows.Select(r => "<tr>" + string.Concat(columns.Select(c => $"<td>{Encode(r[c])}</td>")) + "</tr>\n")) + "</table>\n";

        private static string Encode(JToken value) => WebUtility.HtmlEncode(value == null || value.Type == JTokenType.Null ? string.Empty : value.ToString());
    }
}
