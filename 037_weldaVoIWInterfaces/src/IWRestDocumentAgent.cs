/*
 * Declares the REST calls on documents. Check-in and new-version calls return the resulting
 * IWDocument, while checkout, download, unlock, path and history updates report success as a bool.
 * List and search calls report truncation through an out overflow or hasMore flag, which every
 * implementation must assign before returning.
 */
using System.Collections.Generic;

namespace weldaVo.IWInterfaces
{
    /// <summary>REST calls on documents.</summary>
    public interface IWRestDocumentAgent
    {
        string ResponseAsJson { get; }
        IWDocument CheckinDocument(IWDocument document, string filePath, string comment, bool keepCheckedOut);
        bool CheckoutDocument(IWDocument document, IWCheckoutInfo checkoutInfo);
        IWDocument CreateNewVersion(IWDocument document, string filePath, string comment, bool keepCheckedOut);
        bool DownloadDocument(IWDocument document, string filePath);
        bool UnlockDocument(IWDocument document);
        bool UpdateDocumentCheckoutPath(IWDocument document, string checkoutPath);
        bool UpdateDocumentHistory(IWDocument document, IWDocumentHistory[] history);
        /// <summary>
        /// Each filter key maps to an array of values, unlike GetRecentDocuments, whose filters map
        /// each key to a single object.
        /// </summary>
        IWDocument[] GetCheckedOutDocuments(Dictionary<string, string[]> filters);
        IWDocument GetDocument(IWObject document);
        IWCheckoutInfo GetDocumentCheckoutInfo(IWObject document);
        IWDocumentClass[] GetDocumentClasses(IWRestQuery query);
        /// <summary>
        /// An overload of the call above that also takes a database name; the subclass pair below
        /// follows the same pattern.
        /// </summary>
        IWDocumentClass[] GetDocumentClasses(string database, IWRestQuery query);
        IWDocumentSubClass[] GetDocumentSubClasses(string classId, IWRestQuery query);
        IWDocumentSubClass[] GetDocumentSubClasses(string database, string classId, IWRestQuery query);
        object[] GetDocumentPath(IWObject document);
        IWSecurity GetDocumentSecurity(IWDocument document);
        IWDocument[] GetDocumentVersions(IWDocument document, int limit);
        IWDocument[] GetDocuments(string database, IWRestQuery query, out bool overflow);
        IWDocument[] GetRecentDocuments(Dictionary<string, object> filters);
        /// <summary>
        /// The longer overload adds an out hasMore flag and a list of profile fields, which narrows
        /// the fields each returned document carries.
        /// </summary>
        IWDocument[] GetRecentDocuments(Dictionary<string, object> filters, out bool hasMore, List<string> profileFields);
        IWDocument[] SearchDocuments(string database, Dictionary<string, object> filters, int limit, out bool overflow, List<string> profileFields);
    }
}
