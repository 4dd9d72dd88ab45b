/*
 * Checks the offline search pieces against files written under a fresh temporary folder per test
 * instance; Dispose deletes that folder recursively. Document writes a file and wraps it with a
 * profile. Query turns alternating key and value strings into a query collection. The
 * recent-documents fact instead writes under the shared document root and builds a whole cache
 * over it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using iwPortable;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;
using Xunit;

namespace iwPortable.Tests
{
    /// <summary>
    /// The rules the offline searches rest on: document and workspace filters, the result cache's
    /// invalidation, and .url shortcuts to local files.
    /// </summary>
    public class FilterAndCacheTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each instance its own folder, since xUnit creates one instance per
        /// fact.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "portable-" + Guid.NewGuid().ToString("N"));

        public FilterAndCacheTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// The file holds only its name. The filters look at its profile and extension, not its
        /// contents.
        /// </summary>
        private iwPortableDocument Document(string name, string type, string extension, string author, long number)
        {
            string path = Path.Combine(_root, name + "." + extension);
            File.WriteAllText(path, name);
            var profile = new WDocument { Description = name, Type = type, DocExtension = extension, Author = author, DocNum = number };
            return new iwPortableDocument(new FileInfo(path), new DirectoryInfo(_root), profile);
        }

        /// <summary>
        /// Reads the arguments two at a time as key then value, so the count must be even. An odd
        /// count indexes past the end.
        /// </summary>
        private static NameValueCollection Query(params string[] pairs)
        {
            var query = new NameValueCollection();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                query.Add(pairs[i], pairs[i + 1]);
            }
            return query;
        }

        [Fact]
        public void DocumentFiltersMatchTypeNameAuthorNumberAndTheHostsExtensions()
        {
            iwPortableDocument brief = Document("Brief to Court", "WORD", "docx", "Alice", 1234);
            iwPortableDocument sheet = Document("Brief costs", "EXCEL", "xlsx", "Alice", 99);
            iwPortableDocument untypedSheet = Document("Loose costs", "", "xlsx", "Bob", 5);
            iwPortableDocument untypedText = Document("Loose notes", "", "txt", "Bob", 6);

            // The brief passes every term: its type is in the list, BRIEF is in its name in
            // another case, ali is in its author, and 23 is within 1234. The sheet matches type,
            // name and owner, so its expected failure rests on 99 not containing 23.
            var filters = new iwDocFilters(Query("type", "WORD, EXCEL", "name", "BRIEF", "owner", "ali", "document_number", "23"));
            Assert.True(filters.passesFilter(brief));
            Assert.False(filters.passesFilter(sheet));

            // Untyped documents pass the type filter but meet the host's extension list (Word's here).
            var loose = new iwDocFilters(Query("type", "WORD"));
            Assert.True(loose.passesFilter(untypedText));
            Assert.False(loose.passesFilter(untypedSheet));

            // A query that gives no limit is expected to yield 1000. Filters built from different
            // queries get different FilterUID values.
            Assert.Equal(1000, loose.limit);
            Assert.NotEqual(filters.FilterUID, loose.FilterUID);
        }

        [Fact]
        public void WorkspaceFiltersUnwrapFileTargetAndMatchNameOrDescription()
        {
            // The FILE_TARGET:(...) wrapper is removed and the term lowercased, so the anywhere
            // term becomes smith.
            var filters = new iwWorkspaceFilters(Query("anywhere", "FILE_TARGET:(Smith)", "owner", "BOB"));

            Assert.Equal("smith", filters.anywhereFilter);
            // The first workspace matches the description term and the owner BOB in a different
            // case. The second fails only on owner, the third only on description.
            Assert.True(filters.passesFilter(new iwPortableWorkspace(Directory.CreateDirectory(Path.Combine(_root, "m1")), new WWorkspace { Description = "Smith v Jones", Owner = "bob" })));
            Assert.False(filters.passesFilter(new iwPortableWorkspace(Directory.CreateDirectory(Path.Combine(_root, "m2")), new WWorkspace { Description = "Smith v Jones", Owner = "carol" })));
            Assert.False(filters.passesFilter(new iwPortableWorkspace(Directory.CreateDirectory(Path.Combine(_root, "m3")), new WWorkspace { Description = "Other", Owner = "bob" })));
        }

        [Fact]
        public void ResultCacheIsDroppedWhenItsSourceChangesOrWhenForced()
        {
            // Trace: the first call with 10 records the source stamp, and a repeat with 10 keeps
            // the entry, handing back the stored list itself. A call with 11 differs and empties
            // the cache. A forced call with an unchanged 11 empties it too.
            var cache = new iwThreadSafeResultCache();
            var results = new List<iwPortableDocument>();
            List<iwPortableDocument> found;

            cache.InvalidateConditionally(10, false);
            cache.Add("t:WORD", results);
            cache.InvalidateConditionally(10, false);
            Assert.True(cache.TryGetItem("t:WORD", out found));
            Assert.Same(results, found);

            cache.InvalidateConditionally(11, false);
            Assert.False(cache.TryGetItem("t:WORD", out found));

            cache.Add("t:WORD", results);
            cache.InvalidateConditionally(11, true);
            Assert.False(cache.TryGetItem("t:WORD", out found));
        }

        [Fact]
        public void ASearchLeavesTheRecentDocumentsAsTheyWere()
        {
            // A unique name keeps this document apart from anything else under the shared document
            // root that the cache scans.
            string name = "Ledger " + Guid.NewGuid().ToString("N");
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(SysWorkFolder.DocumentRoot, name)).FullName, "ledger.docx");
            File.WriteAllText(path, "older");
            // The profile's description is the folder name, which is what the filter below
            // searches for.
            new WDocument { ID = "DB1!7.1", Description = name, DocExtension = "docx" }.WriteDocumentProfile(path);
            using (var cache = new iwPortableCache())
            {
                // The document is found by search, yet the recent list is empty both before and
                // after, so a search must not count as a recent use.
                cache.populateDocumentsAsyc();
                var filters = new iwDocFilters(Query("name", name));
                Assert.Empty(cache.getRecentDocumentsAsArray(filters));
                Assert.Single(cache.searchDocuments(filters));
                Assert.Empty(cache.getRecentDocumentsAsArray(filters));
            }
        }

        [Fact]
        public void ShortcutLeadsToItsLocalFileOnly()
        {
            // There are three shortcuts: one to an existing local file, one to a web address, and
            // one to a local path that doesn't exist. Only the first resolves to a path; the
            // others give null.
            string target = Path.Combine(_root, "a.docx");
            File.WriteAllText(target, "a");
            string local = Path.Combine(_root, "a.url");
            string web = Path.Combine(_root, "b.url");
            string gone = Path.Combine(_root, "c.url");
            File.WriteAllText(local, "[InternetShortcut]\r\nURL=" + new Uri(target).AbsoluteUri + "\r\n");
            File.WriteAllText(web, "[InternetShortcut]\r\nURL=https://dms.example/a\r\n");
            File.WriteAllText(gone, "[InternetShortcut]\r\nURL=" + new Uri(Path.Combine(_root, "gone.docx")).AbsoluteUri + "\r\n");

            Assert.Equal(target, Utils.getPathContent(local));
            Assert.Null(Utils.getPathContent(web));
            Assert.Null(Utils.getPathContent(gone));
        }
    }
}
