/*
 * Serves document routes of a library or of the customer. Reads go through Get to the library's
 * documents/{id} route, to its checkout, path, security and versions sub-routes, or to the
 * customer's recent and checked-out lists, and ToObject maps the results. Check-out, unlock,
 * download, history, version upload and check-in go through the server's REST client, where a
 * return code of 0 means success, and Record stores the outcome in the status members. Class and
 * sub-class lookups map their entries straight into their own types.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Documents: one document, its check-out details, path, security and versions; the user's
    /// checked-out and recent documents; the search by criteria; the class, sub-class lookups.
    /// </summary>
    public class WRestDocumentAgent : WRestAgent, IWRestDocumentAgent
    {
        public WRestDocumentAgent(IWWeldaVoServer server)
            : base(server)
        {
        }

        /// <summary>
        /// Uses the document's own library or the one its id names, and escapes the id as a single
        /// path segment.
        /// </summary>
        private string DocumentUrl(IWObject document) => $"{LibraryUrl(DatabaseOf(document))}documents/{Escape(document.ID)}";

        public IWDocument GetDocument(IWObject document)
        {
            JObject answer = Get(DocumentUrl(document));
            // Null when the request failed, when data is not an object, or when the item maps to
            // something other than a document.
            return answer?["data"] is JObject data ? ToObject(data) as IWDocument : null;
        }

        public IWCheckoutInfo GetDocumentCheckoutInfo(IWObject document)
        {
            // The data object is deserialized straight into check-out details, and a failed
            // request gives null.
            return (Get(DocumentUrl(document) + "/checkout")?["data"] as JObject)?.ToObject<WCheckoutInfo>();
        }

        /// <summary>One entry per folder the document is filed in: that folder's path (IWFolder[]) from its workspace down.</summary>
        public object[] GetDocumentPath(IWObject document)
        {
            // data is an array of paths, each an array of items. Items that are not folders are
            // dropped, and a failed request gives an empty array.
            JObject answer = Get(DocumentUrl(document) + "/path");
            return (answer?["data"] as JArray ?? new JArray()).Select(path =>
                (object)path.Children<JObject>().Select(ToObject).OfType<IWFolder>().ToArray()).ToArray();
        }

        public IWSecurity GetDocumentSecurity(IWDocument document) => ToSecurity(Get(DocumentUrl(document) + "/security"));

        /// <summary>The versions of the document, newest first.</summary>
        public IWDocument[] GetDocumentVersions(IWDocument document, int limit) =>
            ToObjects<IWDocument>(Get(DocumentUrl(document) + "/versions", Limited(new WRestQuery(), limit)));

        /// <summary>
        /// A customer-level route. Each filter's values are joined by commas, so {"libraries":
        /// ["DB1","DB2"]} gives libraries=DB1,DB2.
        /// </summary>
        public IWDocument[] GetCheckedOutDocuments(Dictionary<string, string[]> filters) =>
            ToObjects<IWDocument>(Get(CustomerUrl + "documents/my-checked-out", Query(filters)));

        public IWDocument[] GetRecentDocuments(Dictionary<string, object> filters) => GetRecentDocuments(filters, out _, null);

        public IWDocument[] GetRecentDocuments(Dictionary<string, object> filters, out bool hasMore, List<string> profileFields)
        {
            JObject answer = Get(CustomerUrl + "recent-documents", Query(filters));
            // No limit is sent, so hasMore is known only from total_count.
            hasMore = Overflow(answer, 0);
            return ToObjects<IWDocument>(answer);
        }

        /// <summary>Documents of a library matching every parameter of the query (document_number, in_use_by, …).</summary>
        public IWDocument[] GetDocuments(string database, IWRestQuery query, out bool overflow)
        {
            // The query goes out unchanged, with no limit, so overflow rests on total_count alone.
            JObject answer = Get(LibraryUrl(database) + "documents", query);
            overflow = Overflow(answer, 0);
            return ToObjects<IWDocument>(answer);
        }

        /// <summary>Documents matching the criteria (fields, anywhere, container_id, include_tree, exclude_emails, …), at most limit.</summary>
        public IWDocument[] SearchDocuments(string database, Dictionary<string, object> filters, int limit, out bool overflow, List<string> profileFields)
        {
            JObject answer = Get(LibraryUrl(database) + "documents", Limited(Query(filters), limit));
            // Passing the limit lets a full page count as overflow when the server sends no
            // total_count.
            overflow = Overflow(answer, limit);
            return ToObjects<IWDocument>(answer);
        }

        /// <summary>Checks the document out to the path in the check-out details (this machine unless they name another).</summary>
        public bool CheckoutDocument(IWDocument document, IWCheckoutInfo checkoutInfo)
        {
            string json = null;
            // checkoutInfo goes by reference to the REST client; only the return code decides the
            // result, 0 meaning checked out.
            int result = Server.RestService.LockDocument(document, ref checkoutInfo, ref json);
            Record(result, json, result == 0);
            return result == 0;
        }

        /// <summary>Keeps the document checked out, now to another local path.</summary>
        public bool UpdateDocumentCheckoutPath(IWDocument document, string checkoutPath) => CheckoutDocument(document, new WCheckoutInfo
        {
            checkout_path = checkoutPath,
            checkout_location = document.checkout_location,
            checkout_comment = document.checkout_comments,
            checkout_due_date = document.checkout_due_date
        });

        public bool UnlockDocument(IWDocument document)
        {
            string json = null;
            IWDocument updated = document;
            // A return of 0 means the lock was removed.
            int result = Server.RestService.DeleteDocumentLock(document, ref updated, ref json);
            Record(result, json, result == 0);
            return result == 0;
        }

        public bool DownloadDocument(IWDocument document, string filePath)
        {
            int result = Server.RestService.GetDocumentFile(document, filePath);
            // A download gives no JSON, so ResponseAsJson is null afterwards.
            Record(result, null, result == 0);
            return result == 0;
        }

        /// <summary>Records each entry in the document's history; false from the first one refused.</summary>
        public bool UpdateDocumentHistory(IWDocument document, IWDocumentHistory[] history)
        {
            // Sends entries in order, so those before a refused one are already recorded. A null
            // or empty history sends nothing, returns true and leaves the status members from the
            // previous call.
            foreach (IWDocumentHistory entry in history ?? new IWDocumentHistory[0])
            {
                string json = null;
                int result = Server.RestService.UpdateDocumentHistory(document, entry, ref json);
                Record(result, json, result == 0);
                if (result != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Uploads the file as the document's next version (checked in unless kept checked out); null when refused.</summary>
        public IWDocument CreateNewVersion(IWDocument document, string filePath, string comment, bool keepCheckedOut)
        {
            string json = null;
            // Stamp passes a null version through unchanged.
            int result = Server.RestService.UploadAsNewVersion(document, document, filePath, null, LockOption(keepCheckedOut), comment, out IWDocument version, ref json);
            Record(result, json, result == 0);
            return Stamp(version);
        }

        /// <summary>Replaces the checked-out version's file (checked in unless kept checked out); null when refused.</summary>
        public IWDocument CheckinDocument(IWDocument document, string filePath, string comment, bool keepCheckedOut)
        {
            string json = null;
            // Replaces the current version's file instead of adding a version. A null result
            // passes through Stamp unchanged.
            int result = Server.RestService.UpdateDocumentWithProfile(document, filePath, null, LockOption(keepCheckedOut), out IWDocument updated, ref json);
            Record(result, json, result == 0);
            return Stamp(updated);
        }

        private static IWEnumFileLockOption LockOption(bool keepCheckedOut) =>
            keepCheckedOut ? IWEnumFileLockOption.WS_FileLock_KeepCheckedOut : IWEnumFileLockOption.iwFileUnlock;

        /// <summary>
        /// A null library means the user's preferred library.
        /// </summary>
        public IWDocumentClass[] GetDocumentClasses(IWRestQuery query) => GetDocumentClasses(null, query);

        public IWDocumentClass[] GetDocumentClasses(string database, IWRestQuery query) =>
            Items(Get(LibraryUrl(database) + "classes", query)).Select(c => (IWDocumentClass)new WDocumentClass
            {
                // AttributeOf maps the required_fields names and drops unknown ones; a missing
                // required_subclass reads as false.
                Id = (string)c["id"],
                Description = (string)c["description"],
                RequiredFields = Attributes(c["required_fields"]),
                RequiredSubClass = (bool?)c["required_subclass"] ?? false
            }).ToArray();

        public IWDocumentSubClass[] GetDocumentSubClasses(string classId, IWRestQuery query) => GetDocumentSubClasses(null, classId, query);

        public IWDocumentSubClass[] GetDocumentSubClasses(string database, string classId, IWRestQuery query) =>
            Items(Get($"{LibraryUrl(database)}classes/{Escape(classId)}/subclasses", query)).Select(c => (IWDocumentSubClass)new WDocumentSubClass
            {
                // An entry without a parent takes the class id that was asked for.
                Id = (string)c["id"],
                Description = (string)c["description"],
                ParentId = (string)c["parent"] ?? classId,
                RequiredFields = Attributes(c["required_fields"])
            }).ToArray();
    }
}
