// Part of the document-server stand-in (stubs/WorkServer): e-mail filing routes.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    /// <summary>
    /// E-mail filing requests, the user's recent e-mails and the mailbox filing folders. The
    /// stand-in cannot fetch a message from a mail server: a filing request files the e-mail
    /// already uploaded with the same msg_id into the target folder, or else records an e-mail
    /// profile without content there (filing_status "profile_only").
    /// </summary>
    public static class EmailRoutes
    {
        public static void Register(Router router)
        {
            const string L = Router.Library;
            router.Add("POST", L + "email/filing-request", FilingRequest);
            router.Add("GET", Router.Customer + "recent-email", RecentEmail);
            router.Add("GET", L + "filing-folders", call =>
                call.List(call.Store.Items("filing_folders").Where(f => (string)f["database"] == call.Library
                    && string.Equals((string)f["mailbox_owner"], call.Q("mailbox_owner") ?? call.UserId, StringComparison.OrdinalIgnoreCase))));
            router.Add("POST", L + "filing-folders", InsertFilingFolder);
            router.Add("PUT", L + "filing-folders/{sid}", UpdateFilingFolder);
            router.Add("DELETE", L + "filing-folders/{sid}", call =>
            {
                FilingFolder(call).Remove();
                call.Changed = true;
                call.Data(new JObject { ["sid"] = long.Parse(call["sid"]) });
            });
        }

        /// <summary>
        /// Body [{doc_profile, properties, filters, email_profile{msg_id, project_id (the server folder; else folder_id), …}}].
        /// Every target folder is checked before anything is filed.
        /// </summary>
        private static void FilingRequest(Call call)
        {
            var requests = call.Json as JArray ?? throw ApiException.BadRequest("an array of filing requests is expected");
            var targets = requests.Children<JObject>().Select(r =>
            {
                var email = r["email_profile"] as JObject ?? new JObject();
                string folderId = (string)email["project_id"] ?? (string)email["folder_id"];
                return (Request: r, Email: email, Folder: call.Store.TryContainer(call.Library, folderId) ?? throw ApiException.NotFound("filing folder " + folderId));
            }).ToList();
            var results = new JArray();
            foreach (var target in targets)
            {
                string msgId = (string)target.Email["msg_id"];
                JObject doc = msgId == null ? null : call.Store.LatestDocuments().FirstOrDefault(d => (string)d["database"] == call.Library && (string)d["msg_id"] == msgId);
                if (doc == null)
                {
                    doc = new JObject();
                    foreach (var p in ((target.Request["doc_profile"] as JObject) ?? new JObject()).Properties().Where(p => p.Name != "database"))
                    {
                        doc[p.Name] = p.Value.DeepClone();
                    }
                    doc["database"] = call.Library;
                    doc["document_number"] = call.Store.Next("documents." + call.Library);
                    doc["version"] = 1;
                    doc["wstype"] = "email";
                    doc["msg_id"] = msgId;
                    doc["subject"] = doc["name"];
                    doc["operator"] = doc["operator"] ?? call.UserId;
                    doc["extension"] = doc["extension"] ?? "msg";
                    doc["size"] = 0;
                    doc["filing_status"] = "profile_only";
                    doc["create_date"] = Store.Now;
                    doc["edit_date"] = Store.Now;
                    doc["_parents"] = new JArray();
                    call.Store.Array("documents").Add(doc);
                }
                var parents = (JArray)(doc["_parents"] ?? (doc["_parents"] = new JArray()));
                if (!parents.Any(p => string.Equals((string)p, (string)target.Folder["id"], StringComparison.OrdinalIgnoreCase)))
                {
                    parents.Add(target.Folder["id"]);
                }
                var record = new JObject
                {
                    ["request_id"] = call.Store.Next("filing_requests"),
                    ["status"] = "filed",
                    ["document_id"] = Store.DocumentId(doc),
                    ["folder_id"] = target.Folder["id"],
                    ["user"] = call.UserId,
                    ["date"] = Store.Now,
                    ["request"] = target.Request.DeepClone()
                };
                call.Store.Array("filing_requests").Add(record);
                call.Store.Touch(call.User, doc, "edit");
                results.Add(new JObject { ["request_id"] = record["request_id"], ["status"] = "filed", ["document_id"] = record["document_id"], ["msg_id"] = msgId });
            }
            call.Changed = true;
            call.Data(results);
        }

        /// <summary>GET recent-email?libraries=: e-mails the caller filed, uploaded or opened, newest first.</summary>
        private static void RecentEmail(Call call)
        {
            var libraries = call.QList("libraries");
            var emails = call.Store.History(call.User, call.QInt("since_days", 0)).Where(h => (string)h["wstype"] == "email")
                .Select(h => (string)h["object_id"]).Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(id => call.Store.TryDocument(null, id))
                .Where(d => d != null && (libraries == null || libraries.Contains((string)d["database"])));
            call.List(emails.Select(call.Store.DocumentView));
        }

        private static JObject FilingFolder(Call call)
        {
            return call.Store.Items("filing_folders").FirstOrDefault(f => (string)f["database"] == call.Library && (string)f["sid"] == call["sid"])
                ?? throw ApiException.NotFound("filing folder " + call["sid"]);
        }

        /// <summary>Copies the posted fields; folder_id is the folder's number in this library (2 for DB1!2), a number to the server, so an ID is refused.</summary>
        private static void Fill(Call call, JObject record, JObject body)
        {
            string folderId = (string)body["folder_id"] ?? (string)record["folder_id"];
            if (!int.TryParse(folderId, out _))
            {
                throw ApiException.BadRequest("folder_id must be the folder's number in the library (2 for " + call.Library + "!2), not " + folderId);
            }
            JObject folder = call.Store.Container(call.Library, folderId);
            foreach (var p in body.Properties().Where(p => p.Name != "sid" && p.Name != "database"))
            {
                record[p.Name] = p.Value.DeepClone();
            }
            record["folder_name"] = folder["name"];
            record["mailbox_owner"] = record["mailbox_owner"] ?? call.UserId;
            if (body["change_when"] == null)
            {
                record["change_when"] = Store.Now;
            }
            call.Changed = true;
        }

        private static void InsertFilingFolder(Call call)
        {
            var record = new JObject { ["sid"] = call.Store.Next("filing_folders"), ["database"] = call.Library, ["sync_when"] = Store.Now };
            Fill(call, record, (JObject)call.Json);
            call.Store.Array("filing_folders").Add(record);
            call.Data(record);
        }

        private static void UpdateFilingFolder(Call call)
        {
            JObject record = FilingFolder(call);
            Fill(call, record, (JObject)call.Json);
            call.Data(record);
        }
    }
}
