// Part of the document-server stand-in (stubs/WorkServer): document routes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    /// <summary>
    /// Documents with versions and file content: upload into a folder (multipart: part "profile"
    /// with {doc_profile, keep_locked, path, location, due_date, comments, reserved_doc_num,
    /// user_trustees, group_trustees} and one file part), new version, replace the file, edit
    /// the profile, copy, delete, download, path, check-out (lock) state, operations, related
    /// documents, history, reserved numbers, previews of image files, and the user's checked-out
    /// and recent documents. A document checked out by another user refuses changes with 409.
    /// </summary>
    public static class DocumentRoutes
    {
        /// <summary>Keys the server sets itself; a posted profile cannot change them.</summary>
        private static readonly HashSet<string> Managed = new HashSet<string>
        {
            "id", "database", "document_number", "version", "size", "wstype", "iwl", "parent_id", "workspace_id", "workspace_name",
            "is_checked_out", "in_use", "is_in_use", "in_use_by", "in_use_by_description", "checkout_path", "checkout_location",
            "checkout_date", "checkout_due_date", "checkout_comments", "create_date", "edit_date", "edit_profile_date"
        };

        private static readonly string[] LockKeys =
            { "in_use_by", "in_use_by_description", "checkout_path", "checkout_location", "checkout_date", "checkout_due_date", "checkout_comments" };

        private static readonly string[] ImageExtensions = { "png", "jpg", "jpeg", "gif", "bmp" };

        /// <summary>Preview identifiers handed out by the rendition route, by document id.</summary>
        private static readonly Dictionary<string, string> Previews = new Dictionary<string, string>();

        public static void Register(Router router)
        {
            const string L = Router.Library;
            const string D = L + "documents/{id}";
            router.Add("POST", L + "folders/{id}/documents", Upload);
            router.Add("GET", D, call => call.Data(call.Store.DocumentView(call.Store.Document(call.Library, call["id"]))));
            router.Add("PUT", D, UpdateProfile);
            router.Add("DELETE", D, Delete);
            router.Add("GET", D + "/download", Download);
            router.Add("POST", D + "/versions", NewVersion);
            router.Add("GET", D + "/versions/next", NextVersion);
            router.Add("PUT", D + "/file", ReplaceFile);
            router.Add("POST", D + "/copy", Copy);
            router.Add("GET", D + "/path", Path);
            router.Add("GET", D + "/checkout", call => call.Data(CheckoutInfo(call.Store.Document(call.Library, call["id"]))));
            router.Add("POST", D + "/checkout", CheckoutAndDownload);
            router.Add("POST", D + "/lock", call => call.Data(call.Store.DocumentView(Lock(call, call.Store.Document(call.Library, call["id"]), (JObject)call.Json))));
            router.Add("DELETE", D + "/lock", Unlock);
            router.Add("GET", D + "/operations", Operations);
            router.Add("POST", D + "/related-documents", Relate);
            router.Add("POST", D + "/history", History);
            router.Add("GET", L + "documents/reserve", Reserve);
            router.Add("GET", D + "/rendition", Rendition);
            router.Add("GET", Router.Customer + "documents/my-checked-out", CheckedOut);
            router.Add("GET", L + "recent-documents", Recent);
            router.Add("GET", Router.Customer + "recent-documents", Recent);
        }

        private static bool IsCheckedOut(JObject d) => (bool?)d["is_checked_out"] ?? false;

        private static bool HeldBy(JObject d, Call call) => IsCheckedOut(d) && string.Equals((string)d["in_use_by"], call.UserId, StringComparison.OrdinalIgnoreCase);

        private static void EnsureFree(Call call, JObject d)
        {
            if (IsCheckedOut(d) && !HeldBy(d, call))
            {
                throw ApiException.Conflict($"{Store.DocumentId(d)} is checked out by {d["in_use_by"]}");
            }
        }

        /// <summary>Copies the posted profile fields, except those the server manages.</summary>
        private static void ApplyProfile(JObject doc, JObject profile)
        {
            foreach (var p in (profile ?? new JObject()).Properties().Where(p => !Managed.Contains(p.Name) && !p.Name.StartsWith("_")))
            {
                doc[p.Name] = p.Value.DeepClone();
            }
        }

        /// <summary>Reads the multipart upload: the "profile" JSON part and the file part.</summary>
        private static (JObject Body, JObject Profile, byte[] Content, string FileName) ReadUpload(Call call)
        {
            var parts = Multipart.Parse(call.Body, call.ContentType);
            var profilePart = parts.FirstOrDefault(p => p.Name == "profile");
            var filePart = parts.FirstOrDefault(p => p.FileName != null) ?? throw ApiException.BadRequest("the upload has no file part");
            var body = profilePart == null ? new JObject() : JObject.Parse(profilePart.Text);
            return (body, body["doc_profile"] as JObject ?? new JObject(), filePart.Data, filePart.FileName);
        }

        private static void Stamp(Call call, JObject doc, byte[] content)
        {
            doc["edit_date"] = Store.Now;
            doc["last_user"] = call.UserId;
            call.Store.WriteContent(doc, Store.DocumentFile(doc), content);
            call.Changed = true;
        }

        /// <summary>keep_locked=true leaves (or puts) the document checked out to the caller; else it is checked in.</summary>
        private static void ApplyLockOption(Call call, JObject doc, JObject body)
        {
            if ((bool?)body["keep_locked"] ?? false)
            {
                Lock(call, doc, body);
            }
            else
            {
                Release(doc);
            }
        }

        private static void Upload(Call call)
        {
            JObject folder = call.Store.Container(call.Library, call["id"]);
            var upload = ReadUpload(call);
            var doc = new JObject();
            ApplyProfile(doc, upload.Profile);
            doc["database"] = call.Library;
            doc["document_number"] = Reserved(call, upload.Body) ?? call.Store.Next("documents." + call.Library);
            doc["version"] = 1;
            if (string.IsNullOrEmpty((string)doc["name"]))
            {
                doc["name"] = System.IO.Path.GetFileNameWithoutExtension(upload.FileName);
            }
            if (string.IsNullOrEmpty((string)doc["extension"]))
            {
                doc["extension"] = System.IO.Path.GetExtension(upload.FileName).TrimStart('.');
            }
            doc["author"] = doc["author"] ?? call.UserId;
            doc["operator"] = doc["operator"] ?? call.UserId;
            string extension = ((string)doc["extension"]).ToLowerInvariant();
            doc["wstype"] = doc["msg_id"] != null || extension == "msg" || extension == "eml" ? "email" : "document";
            doc["create_date"] = Store.Now;
            doc["edit_profile_date"] = Store.Now;
            doc["_parents"] = new JArray(folder["id"]);
            doc["_user_trustees"] = upload.Body["user_trustees"];
            doc["_group_trustees"] = upload.Body["group_trustees"];
            Stamp(call, doc, upload.Content);
            call.Store.Array("documents").Add(doc);
            ApplyLockOption(call, doc, upload.Body);
            call.Store.Touch(call.User, doc, "edit");
            call.Data(call.Store.DocumentView(doc));
        }

        private static long? Reserved(Call call, JObject body)
        {
            long? number = (long?)body["reserved_doc_num"];
            if (number == null)
            {
                return null;
            }
            var reservation = call.Store.Items("reservations").FirstOrDefault(r => (string)r["database"] == call.Library && (long)r["number"] == number)
                ?? throw ApiException.BadRequest($"document number {number} is not reserved in {call.Library}");
            reservation.Remove();
            return number;
        }

        private static void Reserve(Call call)
        {
            long number = call.Store.Next("documents." + call.Library);
            call.Store.Array("reservations").Add(new JObject { ["database"] = call.Library, ["number"] = number, ["user"] = call.UserId });
            call.Changed = true;
            call.Data(new JObject { ["document_number"] = number, ["version"] = 1 });
        }

        private static void NewVersion(Call call)
        {
            JObject source = call.Store.Document(call.Library, call["id"]);
            var versions = call.Store.Versions((string)source["database"], (long)source["document_number"]).ToList();
            versions.ForEach(v => EnsureFree(call, v));
            var upload = ReadUpload(call);
            var doc = (JObject)versions.Last().DeepClone();
            Release(doc);
            doc.Remove("_file");
            ApplyProfile(doc, upload.Profile);
            doc["version"] = (int)versions.Last()["version"] + 1;
            doc["create_date"] = Store.Now;
            doc["_parents"] = source["_parents"]?.DeepClone();
            versions.Where(v => HeldBy(v, call)).ToList().ForEach(Release);
            Stamp(call, doc, upload.Content);
            call.Store.Array("documents").Add(doc);
            ApplyLockOption(call, doc, upload.Body);
            call.Store.Touch(call.User, doc, "version");
            call.Data(call.Store.DocumentView(doc));
        }

        private static void NextVersion(Call call)
        {
            JObject doc = call.Store.Document(call.Library, call["id"]);
            var latest = call.Store.Versions((string)doc["database"], (long)doc["document_number"]).Last();
            call.Data(new JObject { ["id"] = $"{doc["database"]}!{doc["document_number"]}.{(int)latest["version"] + 1}" });
        }

        private static void ReplaceFile(Call call)
        {
            JObject doc = call.Store.Document(call.Library, call["id"]);
            EnsureFree(call, doc);
            var upload = ReadUpload(call);
            ApplyProfile(doc, upload.Profile);
            Stamp(call, doc, upload.Content);
            ApplyLockOption(call, doc, upload.Body);
            call.Store.Touch(call.User, doc, "edit");
            call.Data(call.Store.DocumentView(doc));
        }

        /// <summary>PUT documents/{id} with {doc_profile: {…}} (or the fields themselves).</summary>
        private static void UpdateProfile(Call call)
        {
            JObject doc = call.Store.Document(call.Library, call["id"]);
            EnsureFree(call, doc);
            var body = (JObject)call.Json;
            ApplyProfile(doc, body["doc_profile"] as JObject ?? body);
            doc["edit_profile_date"] = Store.Now;
            call.Store.Touch(call.User, doc, "edit");
            call.Changed = true;
            call.Data(call.Store.DocumentView(doc));
        }

        private static void Delete(Call call)
        {
            JObject doc = call.Store.Document(call.Library, call["id"]);
            if (IsCheckedOut(doc))
            {
                throw ApiException.Conflict($"{Store.DocumentId(doc)} is checked out by {doc["in_use_by"]}");
            }
            call.Store.DeleteContent(doc);
            doc.Remove();
            call.Changed = true;
            call.Data(new JObject { ["id"] = Store.DocumentId(doc) });
        }

        /// <summary>GET documents/{id}/download[?activity=export]: the file bytes.</summary>
        private static void Download(Call call)
        {
            JObject doc = call.Store.Document(call.Library, call["id"]);
            byte[] content = call.Store.ReadContent(doc);
            call.Store.Touch(call.User, doc, call.Q("activity") == "export" ? "download" : "view");
            call.Changed = true;
            call.Bytes(content, "application/octet-stream", $"{doc["name"]}.{doc["extension"]}");
        }

        /// <summary>POST documents/{id}/checkout: checks the document out and answers its bytes.</summary>
        private static void CheckoutAndDownload(Call call)
        {
            JObject doc = Lock(call, call.Store.Document(call.Library, call["id"]), call.Json as JObject ?? new JObject());
            call.Bytes(call.Store.ReadContent(doc), "application/octet-stream", $"{doc["name"]}.{doc["extension"]}");
        }

        private static void Copy(Call call)
        {
            JObject source = call.Store.Document(call.Library, call["id"]);
            JObject folder = call.Store.Container(call.Library, (string)call.Json["folder_id"]);
            var doc = (JObject)source.DeepClone();
            Release(doc);
            doc["database"] = folder["database"];
            doc["document_number"] = call.Store.Next("documents." + folder["database"]);
            doc["version"] = 1;
            doc["create_date"] = Store.Now;
            doc["_parents"] = new JArray(folder["id"]);
            Stamp(call, doc, call.Store.ReadContent(source));
            call.Store.Array("documents").Add(doc);
            call.Store.Touch(call.User, source, "copy");
            call.Data(new JObject { ["doc_profile"] = call.Store.DocumentView(doc) });
        }

        /// <summary>One array per folder the document is filed in: its chain from the workspace down.</summary>
        private static void Path(Call call)
        {
            JObject doc = call.Store.Document(call.Library, call["id"]);
            var paths = call.Store.ParentsOf(doc).Select(id => call.Store.TryContainer((string)doc["database"], id)).Where(c => c != null)
                .Select(c => new JArray(call.Store.PathOf(c).Select(call.Store.ContainerView)));
            call.Data(new JArray(paths));
        }

        private static JObject CheckoutInfo(JObject doc)
        {
            if (!IsCheckedOut(doc))
            {
                return new JObject();
            }
            var info = new JObject { ["id"] = Store.DocumentId(doc), ["is_checked_out"] = true };
            foreach (string key in LockKeys.Where(k => doc[k] != null))
            {
                info[key == "checkout_comments" ? "checkout_comment" : key] = doc[key];
            }
            return info;
        }

        /// <summary>Body {path, location, due_date, comments}: checks the document out to the caller.</summary>
        private static JObject Lock(Call call, JObject doc, JObject body)
        {
            EnsureFree(call, doc);
            Release(doc);
            doc["is_checked_out"] = true;
            doc["in_use"] = true;
            doc["in_use_by"] = call.UserId;
            doc["in_use_by_description"] = call.User["full_name"];
            doc["checkout_date"] = Store.Now;
            foreach (var key in new[] { ("path", "checkout_path"), ("location", "checkout_location"), ("due_date", "checkout_due_date"), ("comments", "checkout_comments") })
            {
                if (body[key.Item1] != null && body[key.Item1].Type != JTokenType.Null)
                {
                    doc[key.Item2] = body[key.Item1];
                }
            }
            call.Store.Touch(call.User, doc, "checkout");
            call.Changed = true;
            return doc;
        }

        private static void Release(JObject doc)
        {
            doc["is_checked_out"] = false;
            doc["in_use"] = false;
            foreach (string key in LockKeys)
            {
                doc.Remove(key);
            }
        }

        private static void Unlock(Call call)
        {
            JObject doc = call.Store.Document(call.Library, call["id"]);
            EnsureFree(call, doc);
            Release(doc);
            call.Store.Touch(call.User, doc, "checkin");
            call.Changed = true;
            call.Data(call.Store.DocumentView(doc));
        }

        /// <summary>What the caller may do with the document now.</summary>
        private static void Operations(Call call)
        {
            JObject doc = call.Store.Document(call.Library, call["id"]);
            bool free = !IsCheckedOut(doc), mine = HeldBy(doc, call);
            call.Data(new JObject
            {
                ["download"] = true,
                ["copy"] = true,
                ["checkout"] = free,
                ["checkin"] = mine,
                ["unlock"] = mine,
                ["edit_profile"] = free || mine,
                ["new_version"] = free || mine,
                ["delete"] = free
            });
        }

        private static void Relate(Call call)
        {
            JObject doc = call.Store.Document(call.Library, call["id"]);
            var body = (JObject)call.Json;
            JObject target = call.Store.Document(call.Library, (string)body["id"]);
            var relation = new JObject
            {
                ["from"] = Store.DocumentId(doc),
                ["to"] = Store.DocumentId(target),
                ["comments"] = body["comments"],
                ["user"] = call.UserId,
                ["date"] = Store.Now
            };
            call.Store.Array("relations").Add(relation);
            call.Changed = true;
            call.Data(relation);
        }

        /// <summary>Body {audit: {activity_code, application, comments, pages_printed, duration}}.</summary>
        private static void History(Call call)
        {
            JObject doc = call.Store.Document(call.Library, call["id"]);
            var audit = call.Json["audit"] as JObject ?? throw ApiException.BadRequest("an audit entry is expected");
            call.Store.Touch(call.User, doc, (string)audit["activity_code"], (JObject)audit.DeepClone());
            call.Changed = true;
            call.Data(new JObject { ["id"] = Store.DocumentId(doc) });
        }

        /// <summary>
        /// No renderer is rebuilt: image files are their own one-page preview, other files answer
        /// 501. Without "page" the call hands out a preview identifier (read as top-level
        /// "identifier"); with page=1&amp;id=identifier it answers the image bytes.
        /// </summary>
        private static void Rendition(Call call)
        {
            JObject doc = call.Store.Document(call.Library, call["id"]);
            string extension = ((string)doc["extension"] ?? string.Empty).ToLowerInvariant();
            if (!ImageExtensions.Contains(extension))
            {
                throw new ApiException(501, "not_implemented", "the stand-in renders previews of image files only");
            }
            string id = Store.DocumentId(doc);
            if (call.Q("page") == null)
            {
                string identifier = Guid.NewGuid().ToString("N");
                Previews[identifier] = id;
                call.Send(200, new JObject { ["identifier"] = identifier, ["data"] = new JObject { ["identifier"] = identifier, ["pages"] = 1 } });
                return;
            }
            if (!Previews.TryGetValue(call.Q("id") ?? string.Empty, out string previewOf) || previewOf != id || call.QInt("page", 0) != 1)
            {
                throw ApiException.NotFound("preview page");
            }
            call.Bytes(call.Store.ReadContent(doc), "image/" + (extension == "jpg" ? "jpeg" : extension), null);
        }

        private static Func<JObject, bool> Filter(Call call)
        {
            HashSet<string> libraries = call.Library != null ? new HashSet<string>(new[] { call.Library }, StringComparer.OrdinalIgnoreCase) : call.QList("libraries");
            HashSet<string> types = call.QList("type");
            return d => (libraries == null || libraries.Contains((string)d["database"])) && (types == null || types.Contains((string)d["type"] ?? string.Empty));
        }

        /// <summary>GET documents/my-checked-out?limit=&amp;total=&amp;type=: versions checked out to the caller.</summary>
        private static void CheckedOut(Call call)
        {
            var filter = Filter(call);
            call.List(call.Store.Items("documents").Where(d => HeldBy(d, call) && filter(d)).Select(call.Store.DocumentView));
        }

        /// <summary>GET recent-documents?activity=edit,view,…&amp;since_days=&amp;type=: from the caller's activity, newest first.</summary>
        private static void Recent(Call call)
        {
            var filter = Filter(call);
            HashSet<string> activities = call.QList("activity");
            var docs = call.Store.History(call.User, call.QInt("since_days", 0))
                .Where(h => ((string)h["wstype"] == "document" || (string)h["wstype"] == "email") && (activities == null || activities.Contains((string)h["activity"] ?? string.Empty)))
                .Select(h => (string)h["object_id"]).Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(id => call.Store.TryDocument(null, id)).Where(d => d != null && filter(d));
            call.List(docs.Select(call.Store.DocumentView));
        }
    }
}
