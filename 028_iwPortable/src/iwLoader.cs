/*
 * Reads document files under the document root into in-memory lists. A recent-documents pass
 * follows every .url shortcut under the root, loads each target and returns the target paths. An
 * all-documents pass then reads the root folder and each immediate subfolder, leaving those target
 * paths out of the search list. It publishes the growing list after every folder and stores each
 * subfolder's documents under its backslash path. Every loader carries a volatile stop flag that
 * ends its loops between files or folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using weldaVo.Utilities;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using System.Collections;

namespace iwPortable
{
    public class baseLoaderClass
    {
        /// <summary>
        /// Extensions are compared after lower-casing, so .INI is skipped as well.
        /// </summary>
        protected String[] excludedExtensions = { ".ini", ".prf", ".cmt", ".wbk" };

        private Comparer<iwPortableDocument> documentSorter = new iwDocumentSorter();

        /// <summary>
        /// iwDocumentSorter orders by edit_date descending, so the list is sorted in place with the
        /// newest first.
        /// </summary>
        protected void SortArray(ref List<iwPortableDocument> wArray)
        {
            wArray.Sort(documentSorter);
        }

        /// <summary>
        /// Reads only the files directly inside folder, not its subfolders. Each parsed file goes
        /// to the returned list when it passes filters. Separately, it goes to allDocumentsArray
        /// unless its path, with forward slashes turned into backslashes, is in files_to_skip. The
        /// two decisions are independent, so a skipped file can still be returned. The returned
        /// list is sorted newest edit_date first.
        /// </summary>
        protected List<iwPortableDocument> addFilesFromFolder(iwLoader caller, String folder, ref List<iwPortableDocument> allDocumentsArray, iwDocFilters filters = null, List<String> files_to_skip = null)
        {
            Log.TraceEnter();
            DirectoryInfo dir = new DirectoryInfo(folder);
            iwPortableDocument wObj = null;
            List<iwPortableDocument> filteredDocumentsArray = new List<iwPortableDocument>();
            foreach (string fName in Directory.EnumerateFiles(folder))
            {
                if (caller.StopRequested)
                {
                    break;
                }
                FileInfo fInfo = new FileInfo(fName);
                if (excludedExtensions.Contains(fInfo.Extension.ToLower()))
                    continue;
                if (Utils.getIWPortableDocument(fName, dir, out wObj))
                {
                    if (filters == null || filters.passesFilter(wObj))
                    {
                        filteredDocumentsArray.Add(wObj);
                    };
                    if (files_to_skip == null || !files_to_skip.Contains(fName.Replace('/', '\\')))
                    {
                        allDocumentsArray.Add(wObj); 
                    }
                }
            }
            SortArray(ref filteredDocumentsArray);
            Log.TraceExit();
            return filteredDocumentsArray;
        }
    }

    public class iwAllDocumentsLoader : iwLoader
    {
        public void loadAllDocumentsForSearch(string rootPath, List<string> files_to_skip, ref iwThreadSafeResultCache _matterDocumentCache, ref iwThreadSafeResultCache _searchDocumentCache, ref iwThreadSafeList<iwPortableDocument> _olderDocuments)
        {
            Log.TraceEnter();
            DateTime start = DateTime.Now;
            List<iwPortableDocument> alLDocumentsTemp = new List<iwPortableDocument>();
            Log.Debug("iwPortable cache - Start reading older documents in memory for search");
            if (Directory.Exists(rootPath))
            {
                // Files directly in the root are loaded and published before any subfolder is
                // read, so searches see partial results early.
                this.addFilesFromFolder(this, rootPath, ref alLDocumentsTemp, null,files_to_skip);
                updateAllDocumentsCache(ref alLDocumentsTemp, ref _searchDocumentCache , ref _olderDocuments);
                foreach (string path in Directory.EnumerateDirectories(rootPath))
                {
                    if (StopRequested)
                    {
                        break;
                    }
                    List<iwPortableDocument> wArray = this.addFilesFromFolder(this, path, ref alLDocumentsTemp, null, files_to_skip);
                    // The whole accumulated list is re-sorted and republished after each folder;
                    // the conditional invalidation is not forced here.
                    updateAllDocumentsCache(ref alLDocumentsTemp, ref _searchDocumentCache, ref _olderDocuments);
                    lock (_matterDocumentCache)
                    {
                        // A folder's cached list holds all its parsed documents, including those
                        // on the skip list, because no filter is passed and the returned list
                        // ignores files_to_skip.
                        _matterDocumentCache.Add(path.Replace('/', '\\'), wArray);
                    }
                }
                // A final forced invalidation runs once all folders are read, or once a stop
                // request has cut the loop short.
                _searchDocumentCache.InvalidateConditionally(alLDocumentsTemp.Count, true);
            }            
            TimeSpan elapsed = DateTime.Now - start;
            Log.Debug("iwPortable cache - Done reading older documents into memory for search in " + (int)elapsed.TotalSeconds + " seconds");
            Log.TraceExit();
        }

        private void updateAllDocumentsCache(ref List<iwPortableDocument> wAllDocsArray, ref iwThreadSafeResultCache _searchDocumentCache, ref iwThreadSafeList<iwPortableDocument> _olderDocuments, Boolean forceCacheSynch = false)
        {
            Log.TraceEnter();
            Log.Debug("Refresh all documents cache, cache size=" + wAllDocsArray.Count);
            SortArray(ref wAllDocsArray);
            _olderDocuments.Set(wAllDocsArray);
            _searchDocumentCache.InvalidateConditionally(wAllDocsArray.Count, forceCacheSynch);
            Log.TraceExit();
        }
    }

    public class iwLoader : baseLoaderClass
    {
        private volatile bool _stopRequested = false;
        /// <summary>
        /// The flag is volatile so that a Stop() call from another thread is seen by a loader's
        /// loop without locking; nothing here clears it once set.
        /// </summary>
        public bool StopRequested { get { return _stopRequested; } }
        public void Stop()
        {
            _stopRequested = true;
        }

    }

    public class iwRecentDocumentsLoader : iwLoader
    {
        //return list of recent files, and get the list of files that should be skipped in the rest of the data load
        public List<String> scanForRecentDocuments(string path, ref iwThreadSafeList<iwPortableDocument> _recentDocuments)
        {
            Log.TraceEnter();
            // Searches every subfolder of path for .url shortcuts, not only the top level.
            ArrayList recentDocs = new ArrayList(Directory.GetFiles(path, "*.url", SearchOption.AllDirectories));
            List<iwPortableDocument> recentDocuments = new List<iwPortableDocument>();
            List<string> files_to_skip = new List<string>();
            foreach (string fName in recentDocs)
            {
                if (StopRequested)
                {
                    break;
                }
                String docPath = Utils.getPathContent(fName);
                if (null != docPath)
                {
                    iwPortableDocument sDocument = null;
                    FileInfo fInfo = new FileInfo(docPath);
                    string folder = Path.GetDirectoryName(docPath);
                    // The folder is given a trailing backslash before it is passed as the
                    // document's directory.
                    if (!folder.EndsWith(@"\"))
                    {
                        folder = folder + @"\";
                    }
                    DirectoryInfo dir = new DirectoryInfo(folder);
                    if (Utils.getIWPortableDocument(fInfo.FullName, dir, out sDocument))
                    {
                        recentDocuments.Add(sDocument);
                        // The skip list keeps docPath as read from the shortcut;
                        // addFilesFromFolder matches it against enumerated paths after turning
                        // their slashes into backslashes.
                        files_to_skip.Add(docPath);
                    }
                }
            }
            // The recent list is published once, after the whole scan or after a stop request.
            _recentDocuments.Set(recentDocuments);
            Log.TraceExit();
            return files_to_skip;
        }
    }
}
