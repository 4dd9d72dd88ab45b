/*
 * Scans the local document root for recently touched files that still need uploading, and
 * classifies documents and workspaces as offline ("portable") by their ID strings. The public
 * HasUnloadedDocument gathers files changed in the last 30 days through RecursiveGetRecentFiles
 * into a list sorted newest first, then checks them one by one. GetPortableDocumentType is the
 * single classifier: IsPortableDocument builds on it, and the IsPortableWorkspace overloads
 * compare against "offline!0". FindFirstOfflineNewVersion finds a local "#.0" copy of a document
 * by matching its number in the file name.
 */
#pragma warning disable S2376 // Write-only properties should not be used
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Exposed to COM under a fixed GUID and ProgId; ClassInterfaceType.None means COM clients get
    /// no generated class interface.
    /// </summary>
    [ComVisible(true), Guid("8D21B271-1811-43E9-863C-C8E52CB5FEF4"), ProgId("Com.weldaVo.iwCommandUtilities.WPortableManager")]
    [ClassInterface(ClassInterfaceType.None)]
    public class WPortableManager
    {
        private const int MAX_FULLNAME = 218;
        private const int MAX_WORK_PATH = 190;

        /// <summary>
        /// Result of GetPortableDocumentType, decided only from the document's VirtualID or ID
        /// string.
        /// </summary>
        public enum PortableDocumentType
        {
            Unknown,
            OnlineDocument,
            OfflineNewDocument,  // offline!0.0 new
            OfflineNewVersion    // offline!#.0 (version uploaded) - new
        }

        /// <summary>
        /// A null filters array gives an empty filter list, which is passed on to
        /// FileUtil.ShouldHandleLocalFile.
        /// </summary>
        public static bool HasUnloadedDocument(IWOptions wOptions, string[] filters, string[] excludedFiles)
        {
            Log.TraceEnter();
            string root = SysWorkFolder.DocumentRoot;
            List<string> lstFilter = new List<string>();

            if (filters != null)
            {
                lstFilter.AddRange(filters);
            }

            bool hasDoc = HasUnloadedDocument(wOptions, new DirectoryInfo(root), lstFilter, excludedFiles);
            Log.TraceExit(hasDoc.ToString());

            return hasDoc;
        }


        /// <summary>
        /// Returns true at the first candidate that is virtual, checked out or modified and whose
        /// file is not in use; the search starts with the newest file.
        /// </summary>
        protected static Boolean HasUnloadedDocument(IWOptions wOptions, DirectoryInfo folder, List<string> filters, string[] excludedFiles)
        {
            // Filter all recently modified file.
            var files = new SortedList<DateTime, string>(new DuplicatedKeyComparer<DateTime>());
            // RecursiveGetRecentFiles already returns at once for a missing folder, so the Exists
            // check after it only turns that case into false.
            RecursiveGetRecentFiles(folder, files, 30, filters);
            if (!folder.Exists)
            {
                return false;
            }

            // scan all unloaded file, if modified, break 
            int maxNumOfDocs = 50;
            // The limit of 50 counts only files that have a profile and did not qualify; excluded
            // files and files with no profile do not use it up.
            foreach (string file in files.Values)
            {
                // Matching ignores case, so "C:\A.DOCX" in the excluded list also skips
                // "c:\a.docx".
                if (excludedFiles.Contains(file, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }
                IWDocument wDoc = WDocProfileManager.GetWDocumentFromPath(file);
                if (wDoc == null)
                {
                    continue; 
                }

                if ((wDoc.IsVirtual || wDoc.IsCheckedOut || IsDocumentModified(wDoc, wOptions)) && !FileUtil.IsInUse(wDoc.FilePath))
                {
                    Log.Debug(string.Format("found unloaded offline document {0}", wDoc.FilePath));
                    return true;
                }

                if (--maxNumOfDocs == 0)
                {
                    break;
                }
            }

            return false;
        }


        /// <summary>
        /// Lets a SortedList hold several files with the same timestamp and sorts them newest
        /// first.
        /// </summary>
        internal class DuplicatedKeyComparer<Tkey> : IComparer<Tkey> where Tkey : IComparable
        {
            public int Compare(Tkey x, Tkey y)
            {
                // Swapping the arguments reverses the order: for x = 10:00 and y = 11:00 the
                // result is 1, so the 11:00 entry comes first.
                int result = y.CompareTo(x);
                if (result == 0)
                {
                    // Never returning 0 keeps SortedList.Add from throwing on a duplicate key;
                    // equal times go in side by side.
                    return 1;
                }
                else
                {
                    return result;
                }
            }
        }

        protected static void RecursiveGetRecentFiles(DirectoryInfo parent, SortedList<DateTime, string> result, long lNumberOfDays, List<string> includeFilter)
        {
            if (!parent.Exists)
            {
                return;
            }

            FileInfo curFile;
            // One reference time per directory call, passed to every ShouldHandleLocalFile check
            // for that folder's files.
            DateTime cmpTime = DateTime.Now;

            // files
            foreach (var f in parent.GetFiles())
            {
                curFile = f as FileInfo;
                if (FileUtil.ShouldHandleLocalFile(curFile, true, includeFilter, lNumberOfDays, cmpTime))
                {
                    // The key is the later of creation and last write time; a file created at
                    // 09:00 with a write time of 08:00 (as after a copy) is keyed at 09:00.
                    if (DateTime.Compare(curFile.CreationTime, curFile.LastWriteTime) <= 0)
                    {
                        result.Add(curFile.LastWriteTime, curFile.FullName);
                    }
                    else
                    {
                        result.Add(curFile.CreationTime, curFile.FullName);
                    }
                }
            }

            // Subfolders are searched depth first and add their files to the same sorted list.
            foreach (var d in parent.GetDirectories())
            {
                RecursiveGetRecentFiles(d, result, lNumberOfDays, includeFilter);
            }
        }

        /// <summary>
        /// Passes false as the third argument of WDocumentManager.IsWorkSiteFileModified.
        /// </summary>
        public static bool IsDocumentModified(IWDocument wDoc, IWOptions wOptions)
        {
            return WDocumentManager.IsWorkSiteFileModified(wDoc, wOptions, false);
        }


        #region Offline Document and Folder Utilities

        /// <summary>
        /// Decide if the document is a portable doc or not.
        ///
        /// A portable document is created bu desktop client when WeldaVo related application is offline.
        /// A non portable document is created by Worksite - online.
        /// </summary>
        /// <returns>
        /// PortableDocumentType:
        ///   Unknown
        ///   OnlineDocument
        ///   OfflineNewDocument
        ///   OfflineNewVersion
        /// </returns>
        public static PortableDocumentType GetPortableDocumentType(IWDocument wDoc)
        {
            if (wDoc == null)
            {
                return PortableDocumentType.Unknown;
            }

            string offlinewId = string.Empty;
            // A virtual document is identified by VirtualID, a document in the "offline" database
            // by ID; any other document is online.
            if (wDoc.IsVirtual)
            {
                offlinewId = wDoc.VirtualID;
            }
            else if (wDoc.Database == "offline")
            {
                offlinewId = wDoc.ID;
            }
            else
            {
                //
                // This is not a portable doc
                //
                return PortableDocumentType.OnlineDocument;
            }

            // An empty ID on a virtual or offline document falls through to Unknown.
            if (!string.IsNullOrEmpty(offlinewId))
            {
                // 0.0 new document
                if (string.Compare(offlinewId, "offline!0.0", true) == 0)
                {
                    return PortableDocumentType.OfflineNewDocument;
                }

                // #.0 new version
                // wDoc.ID = offline!#.0
                string sRegMatchNewVersion = string.Format("^{0}$", "offline!#.0".Replace("#", "\\d+").Replace(".", "\\."));
                // The pattern becomes ^offline!\d+\.0$, so "offline!12.0" is a new version, while
                // "offline!12.3" gives Unknown; "offline!0.0" also fits but was caught above as a
                // new document.
                if (Regex.IsMatch(offlinewId, sRegMatchNewVersion, RegexOptions.IgnoreCase))
                {
                    return PortableDocumentType.OfflineNewVersion;
                }
            }

            return PortableDocumentType.Unknown;
        }

        /// <summary>
        /// Determine if a workspace is an offline workspace
        /// </summary>
        /// <returns></returns>
        public static bool IsPortableWorkspace(IWWorkspace workspace)
        {
            if (workspace == null)
            {
                return false;
            }

            // Comparison ignores case, so "OFFLINE!0" also counts as the offline workspace.
            if (string.Compare(workspace.ID, "offline!0", true) == 0)
            {
                return true;
            }

            return false;
        }

        public static bool IsPortableWorkspace(string wID)
        {
            // A null ID compares as less than any string, so it gives false.
            return (string.Compare(wID, "offline!0", true) == 0);
        }

        /// <summary>
        /// Determine if this document is an offline newDocument or newVersion
        /// </summary>
        public static bool IsPortableDocument(IWDocument wDoc)
        {
            PortableDocumentType documentType = GetPortableDocumentType(wDoc);
            switch (documentType)
            {
                case PortableDocumentType.OfflineNewVersion:
                case PortableDocumentType.OfflineNewDocument: return true;

                default: return false;
            }
        }

        /// <summary>
        /// Find the first offline document which has the same doc# but newer version#
        ///
        /// Will be used when the newer version is created and uploaded successfully but
        /// failed to convert the same #.0 document to #.VNumber
        /// </summary>
        public static string FindFirstOfflineNewVersion(IWDocument wDoc, IWOptions wOptions)
        {
            string targetRootFolder = SysWorkFolder.DocumentRoot;
            string searchFilter = string.Format("*({0}.0).*", wDoc.DocNum);
            // For DocNum 42 the filter is "*(42.0).*", which matches a name such as "Memo
            // (42.0).docx" in any folder below the document root.
            string[] files = Directory.GetFiles(targetRootFolder, searchFilter, SearchOption.AllDirectories);
            if (files == null || files.Length == 0)
            {
                return string.Empty;
            }

            string offlineNewVersionDoc = string.Empty;
            foreach (string file in files)
            {
               // Temporary files are skipped; the first other match in the returned array is the
               // result, and empty means none was found.
               if (FileUtil.IsTempFile(file))
               {
                   continue;
               }
               offlineNewVersionDoc = file;
               break;
           }

            return offlineNewVersionDoc;
        }
        #endregion
    }
}
