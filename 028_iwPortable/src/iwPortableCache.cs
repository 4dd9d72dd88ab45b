/*
 * Keeps a process-wide, in-memory index of the documents and workspaces under the document root
 * and answers filtered queries from it. Creating the instance starts two background threads. One
 * scans .url shortcuts into the recent list, sets a loaded flag, then reads the root and its
 * immediate subfolders into the older-documents list and the per-folder cache. The other builds
 * the workspace list from the root's subfolders. Queries copy these shared lists, apply a filter
 * predicate and cache document results by FilterUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using System.Collections;
using System.Collections.Concurrent;

namespace iwPortable
{
    public class iwPortableCache : iwLoader, IDisposable
    {
        private Thread documentsThread;
        private Thread mattersThread;
        protected bool _disposed = false;
        private static iwPortableCache _cache;
        /// <summary>
        /// Creates the instance on first call, which also starts its threads; ResetCache drops the
        /// reference without disposing it.
        /// </summary>
        public static iwPortableCache GetInstance()
        {
            if (_cache == null)
            {
                _cache = new iwPortableCache();
            }
            return _cache;
        }

        public static void ResetCache()
        {
            _cache = null;
        }

        /// <summary>
        /// The constructor assigns this again after the initializer has run.
        /// </summary>
        private readonly string _rootPath = SysWorkFolder.DocumentRoot;
        private readonly iwRecentDocumentsLoader recentDocumentsLoader = new iwRecentDocumentsLoader();
        private readonly iwAllDocumentsLoader allDocumentsLoader = new iwAllDocumentsLoader();

        private iwThreadSafeList<iwPortableDocument> _recentDocuments = new iwThreadSafeList<iwPortableDocument>();
        private iwThreadSafeResultCache _matterDocumentCache = new iwThreadSafeResultCache();
        private iwThreadSafeList<iwPortableWorkspace> _recentMatters = new iwThreadSafeList<iwPortableWorkspace>();
        private iwThreadSafeResultCache _recentDocumentFilterCache = new iwThreadSafeResultCache();
        /// <summary>
        /// The flag is volatile because the documents thread writes it and request threads read it.
        /// </summary>
        private volatile bool _recentDocumentsLoaded = false;

        private iwThreadSafeList<iwPortableDocument> _olderDocuments = new iwThreadSafeList<iwPortableDocument>();
        private iwThreadSafeResultCache _searchDocumentCache = new iwThreadSafeResultCache();

        private Comparer<iwPortableWorkspace> _WorkspaceSorter = new iwWorkspaceSorter();

        public iwPortableCache()
        {
            _rootPath = SysWorkFolder.DocumentRoot;
            EnsureDirectoryExists(_rootPath);
            // The root is created before the threads start, so their directory enumeration does
            // not fail on a first run.
            documentsThread = new Thread(
                () => { populateDocumentsAsyc(); }
            );
            documentsThread.Start();
            mattersThread = new Thread(
                () => { populateMattersAsyc(); }
            );
            mattersThread.Start();
        }

        ~iwPortableCache()
        {
            Dispose(!_disposed);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the first call with disposing true stops the loaders; later calls do nothing.
        /// Stopping only sets flags that the loops check between files or folders, and the threads
        /// are not joined.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if ((!_disposed) && disposing)
            {
                _disposed = true;
                StopBackgroundThreads();
            }
        }

        private void StopBackgroundThreads()
        {
            this.recentDocumentsLoader.Stop();
            this.allDocumentsLoader.Stop();
        }

        private static void EnsureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public void populateMattersAsyc()
        {
            Log.TraceEnter();
            Log.Debug("Start reading recent matters into memory");
            DateTime start = DateTime.Now;
            lock (_recentMatters)
            {
                _recentMatters.Set(getAllMattersAsArray());
            }
            
            TimeSpan elapsed = DateTime.Now - start;
            Log.Debug("iwPortable cache - done reading recent matters into memory, " + (int)elapsed.TotalSeconds + " seconds");
            Log.Debug("iwPortable Matter load background thread exiting");
            Log.TraceExit();            
        }

        public void populateDocumentsAsyc()
        {
            Log.TraceEnter();
            // Recent documents are scanned first so that their target paths can be kept out of the
            // older-documents list.
            List<string> files_to_skip = recentDocumentsLoader.scanForRecentDocuments(_rootPath, ref _recentDocuments);
            // The flag is set only after the recent list is published, so a reader that sees true
            // also sees the full list.
            _recentDocumentsLoaded = true;
            allDocumentsLoader.loadAllDocumentsForSearch(_rootPath, files_to_skip, ref _matterDocumentCache, ref _searchDocumentCache, ref _olderDocuments);
            Log.Debug("iwPortable Document load background thread exiting");
            Log.TraceExit();
        }

        public List<iwPortableDocument> searchDocuments(iwDocFilters filters)
        {
            Log.TraceEnter();
            List<iwPortableDocument> wList = null;
            // Results are cached per FilterUID: recent matches come first, followed by older
            // documents in their newest-first order.
            if (!_searchDocumentCache.TryGetItem(filters.FilterUID, out wList))
            {
                wList = new List<iwPortableDocument>(getRecentDocumentsAsArray(filters));
                var wSearchArray = _olderDocuments.GetCopy();
                wSearchArray = wSearchArray.Where(p => filters.passesFilter(p)).ToList();
                wList.AddRange(wSearchArray);
                _searchDocumentCache.Add(filters.FilterUID, wList);
            }
            Log.TraceExit();
            return wList;
        }

        public List<iwPortableDocument> getRecentDocumentsAsArray(iwDocFilters filters)
        {
            Log.TraceEnter();
            List<iwPortableDocument> wList = null;
            if (!_recentDocumentFilterCache.TryGetItem(filters.FilterUID, out wList))
            {
                // The flag is read before the copy is taken. If it was already true, the copy
                // holds the complete list and is cached; otherwise the partial result is returned
                // uncached and rebuilt on a later call.
                bool recentLoaded = _recentDocumentsLoaded;
                wList = _recentDocuments.GetCopy().Where(d => filters.passesFilter(d))
                                  .ToList();
                if (recentLoaded)
                {
                    _recentDocumentFilterCache.Add(filters.FilterUID, wList);
                }
            }
            Log.TraceExit();
            return wList;
        }
        public List<iwPortableWorkspace> getRecentMattersAsArrayFiltered(iwWorkspaceFilters wsParams)
        {
            Log.TraceEnter();
            // Filters a copy so that the matters thread can replace the list in the meantime; the
            // result is re-sorted newest activity first.
            var wList = _recentMatters.GetCopy().Where(m => wsParams.passesFilter(m)).ToList();
            wList.Sort(_WorkspaceSorter);
            Log.TraceExit();
            return wList;
        }

        public List<iwPortableDocument> getWorkspaceContentsAsArray(String workspace_id, iwDocFilters filters)
        {
            Log.TraceEnter();
            List<iwPortableDocument> matterDocs = null;
            List<iwPortableDocument> wList;
            // Keys use backslashes to match the keys written by the all-documents loader. On a hit
            // the stored unfiltered list is filtered here. On a miss the folder is read once and
            // its unfiltered documents are cached, including an empty list when the folder does
            // not qualify.
            String key = workspace_id.Replace('/', '\\');
            if (_matterDocumentCache.TryGetItem(key, out matterDocs))
            {
                wList = matterDocs.Where(d => filters.passesFilter(d)).ToList();
            }
            else
            {
                List<iwPortableDocument> allDocsTemp = new List<iwPortableDocument>();
                wList = getWorkspaceContentsFromFolder(key, filters, ref allDocsTemp);
                _matterDocumentCache.Add(key, allDocsTemp);
            }
            Log.TraceExit();
            return wList;
        }

        private List<iwPortableDocument> getWorkspaceContentsFromFolder(String workspace_id, iwDocFilters filters, ref List<iwPortableDocument> allDocs)
        {
            Log.TraceEnter();
            List<iwPortableDocument> wArray;
            // Folders that are missing or that lie outside the document root yield an empty result
            // and are not read.
            if (Directory.Exists(workspace_id) && IsInsideRootPath(workspace_id))
            {
                wArray = this.addFilesFromFolder(this, workspace_id, ref allDocs, filters);
            }
            else
            {
                wArray = new List<iwPortableDocument>();
            }
            SortArray(ref allDocs);
            Log.TraceExit();
            return wArray;
        }

        private bool IsInsideRootPath(String path)
        {
            // GetFullPath first resolves segments such as "..", and both paths then end with one
            // separator before the prefix test. So with root C:\Docs, C:\Docs\Matter passes while
            // C:\DocsOld does not.
            string root = Path.GetFullPath(_rootPath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the unfiltered workspace list so that it can be kept in memory as a List<iwPortableWorkspace>
        /// and filtered later by the user input.
        /// 
        /// Use getRecentMattersAsArrayFiltered() to return the filtered list.
        /// </summary>
        private List<iwPortableWorkspace> getAllMattersAsArray()
        {
            Log.TraceEnter();
            DateTime start = DateTime.Now;
            List<iwPortableWorkspace> wsArray= new List<iwPortableWorkspace>();

            // Only immediate subfolders are considered; a folder counts as a workspace when
            // WWorkspaceProfileManager returns a profile for it.
            foreach (string folder in Directory.EnumerateDirectories(this._rootPath))
            {
                DirectoryInfo dInfo = new DirectoryInfo(folder);
                IWWorkspace ws = WWorkspaceProfileManager.GetWWorkspaceFromPath(dInfo.FullName);
                if (ws != null)
                {
                    var iwWorkspace = new iwPortableWorkspace(dInfo, ws);
                    wsArray.Add(iwWorkspace);
                }
            }

            TimeSpan elapsed = DateTime.Now - start;
            wsArray.Sort(_WorkspaceSorter);
            Log.Debug(wsArray.Count + " workspaces found in " + (int)elapsed.TotalSeconds + " seconds");
            Log.TraceExit();
            return wsArray;
        }
    }
}
