using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// The local copies of the server's documents in the work folder (SysWorkFolder.DocumentRoot):
    /// DocumentRoot/&lt;folder&gt;/&lt;name&gt; (&lt;number&gt;.&lt;version&gt;).&lt;extension&gt;. The folder is the
    /// workspace's, "&lt;server&gt; &lt;workspace id&gt;", for a document of a workspace, else the
    /// library's, "&lt;server&gt; &lt;library&gt;" ("offline" for a document made offline). Each copy
    /// has the profile record of WDocProfileManager beside it, by which its path maps back to the
    /// document; recent documents are .url shortcuts to copies anywhere in the document root.
    /// </summary>
    public static class WDocumentManager
    {
        private static readonly Regex VersionMark = new Regex(@"\s*\(\d+\.\d+\)$");

        /// <summary>
        /// The path of the document's local copy: the copy the document root holds, else the path
        /// a new copy gets (a document just uploaded from this client has none yet, so none is
        /// looked for). For a workspace (or with isWorkspace), the folder of its documents.
        /// </summary>
        public static string GetDocumentFullPath(IWObject wObject, IWOptions wOptions, bool fromNRTClientUpload = false, bool isWorkspace = false)
        {
            if (wObject == null)
            {
                return null;
            }
            var wDoc = isWorkspace ? null : wObject as IWDocument;
            string folder = wDoc == null ? wObject.ID : !string.IsNullOrEmpty(wDoc.workspace_id) ? wDoc.workspace_id : wDoc.Database;
            folder = string.IsNullOrEmpty(folder) ? "offline" : folder;
            if (!string.IsNullOrEmpty(wObject.ServerName))
            {
                folder = wObject.ServerName + " " + folder;
            }
            folder = Path.Combine(SysWorkFolder.DocumentRoot, SafeName(folder));
            if (wDoc == null)
            {
                return folder;
            }
            WDocProfileManager.GetDBNumVerFromID(wDoc.ID, out long number, out long version);
            number = wDoc.DocNum > 0 ? wDoc.DocNum : number;
            string mark = $"({number}.{(wDoc.VersionNumber > 0 ? wDoc.VersionNumber : version)})";
            // A new document (number 0) has no copy of its own to find.
            if (!fromNRTClientUpload && !wDoc.IsVirtual && number > 0 && WDocument.IsWellFormedIdString(wDoc.ID, WDocument.WDocumentIdKind.WDocumentIdKindDocument))
            {
                string copy = Directory.EnumerateFiles(SysWorkFolder.DocumentRoot, "*" + mark + "*", SearchOption.AllDirectories)
                    .FirstOrDefault(file => WDocProfileManager.GetWDocumentFromPath(file)?.HasSameID(wDoc) == true);
                if (copy != null)
                {
                    return copy;
                }
            }
            string name = string.IsNullOrWhiteSpace(wDoc.Description) ? "Document" : wDoc.Description;
            string extension = wDoc.DocExtension?.TrimStart('.');
            return Path.Combine(folder, SafeName(name) + " " + mark + (string.IsNullOrEmpty(extension) ? string.Empty : "." + extension));
        }

        /// <summary>The document whose local copy the file is; null for any other file.</summary>
        public static IWDocument GetWObjectFromPath(string path)
        {
            return WDocProfileManager.GetWDocumentFromPath(path);
        }

        /// <summary>Whether the file is the local copy of a document, and which.</summary>
        public static bool IsWorkSiteDocument(string path, out IWDocument wDoc)
        {
            wDoc = GetWObjectFromPath(path);
            return wDoc != null;
        }

        /// <summary>The local copy of the document with the id; null when there is none.</summary>
        public static IWDocument GetWDocumentFromID(string id, IWOptions wOptions)
        {
            IWDocument partial = GetPartialDocumentInfoFromID(id);
            return partial == null ? null : GetWObjectFromPath(GetDocumentFullPath(partial, wOptions));
        }

        /// <summary>What a document id tells by itself: "DB!123.4" is version 4 of 123 in DB; null for another id.</summary>
        public static IWDocument GetPartialDocumentInfoFromID(string id)
        {
            if (!WDocument.IsWellFormedIdString(id, WDocument.WDocumentIdKind.WDocumentIdKindDocument))
            {
                return null;
            }
            string database = WDocProfileManager.GetDBNumVerFromID(id, out long number, out long version);
            return new WDocument { ID = id, Database = database, DocNum = number, VersionNumber = version };
        }

        public static bool IsWorkSiteFileModified(string path, IWOptions wOptions, bool virtualIsModified = true)
        {
            return IsWorkSiteFileModified(GetWObjectFromPath(path), wOptions, virtualIsModified);
        }

        /// <summary>
        /// Whether the local copy differs from the content the server has (the hash in its
        /// profile). A document never uploaded (virtual) counts as modified unless told otherwise.
        /// </summary>
        public static bool IsWorkSiteFileModified(IWDocument wDoc, IWOptions wOptions, bool virtualIsModified = true)
        {
            if (wDoc == null || !File.Exists(wDoc.FilePath))
            {
                return false;
            }
            if (wDoc.IsVirtual && virtualIsModified)
            {
                return true;
            }
            string hash = GetFileHash(wDoc.FilePath);
            return !string.IsNullOrEmpty(wDoc.Hash) && hash != null && !string.Equals(hash, wDoc.Hash, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Whether a recent-document shortcut leads to the file, or into the folder (never to a web address).</summary>
        public static bool IsDocumentInRecent(IWOptions wOptions, string path)
        {
            if (string.IsNullOrEmpty(path) || Uri.TryCreate(path, UriKind.Absolute, out Uri given) && !given.IsFile)
            {
                return false;
            }
            string full = Path.GetFullPath(path).TrimEnd('\\', '/');
            foreach (string shortcut in Directory.EnumerateFiles(SysWorkFolder.DocumentRoot, "*.url", SearchOption.AllDirectories))
            {
                var url = new char[2048];
                int length = VelveMexNativeMethods.GetPrivateProfileString("InternetShortcut", "URL", string.Empty, url, url.Length, shortcut);
                if (Uri.TryCreate(new string(url, 0, length), UriKind.Absolute, out Uri target) && target.IsFile)
                {
                    string local = Path.GetFullPath(target.LocalPath);
                    if (string.Equals(local, full, StringComparison.OrdinalIgnoreCase) || local.StartsWith(full + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>The document name a file name gives: "Brief (12.3).docx" gives "Brief".</summary>
        public static string GetDescriptionFromFileName(string fileName, IWOptions wOptions)
        {
            return VersionMark.Replace(Path.GetFileNameWithoutExtension(fileName ?? string.Empty), string.Empty);
        }

        /// <summary>The SHA-256 of the file's content (lower-case hex); null when it can't be read.</summary>
        internal static string GetFileHash(string path)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (SHA256 sha = SHA256.Create())
                {
                    return string.Concat(sha.ComputeHash(stream).Select(b => b.ToString("x2")));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.Warn($"cannot read {path}: {ex.Message}");
                return null;
            }
        }

        /// <summary>A name that every file system takes: no separators or reserved characters, at most 100 characters.</summary>
        private static string SafeName(string name)
        {
            string safe = new string(name.Select(c => c < ' ' || "\\/:*?\"<>|".IndexOf(c) >= 0 ? '_' : c).ToArray()).Trim().TrimEnd('.');
            return safe.Length > 100 ? safe.Substring(0, 100).TrimEnd() : safe;
        }
    }
}
