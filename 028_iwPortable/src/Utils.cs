using System;
using System.IO;
using System.Linq;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace iwPortable
{
    /// <summary>
    /// Reads the offline cache's records from the files of the document root.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The record of a local file that carries a document profile; false for other files.
        /// </summary>
        public static bool getIWPortableDocument(string path, DirectoryInfo folder, out iwPortableDocument document)
        {
            document = null;
            try
            {
                IWDocument profile = WDocumentManager.GetWObjectFromPath(path);
                if (profile == null)
                {
                    return false;
                }
                document = new iwPortableDocument(new FileInfo(path), folder, profile);
                return true;
            }
            catch (Exception ex)
            {
                Log.Debug("iwPortable: no document record for " + path, ex);
                return false;
            }
        }

        /// <summary>
        /// The local file a .url shortcut points to ("URL=file:///…"), or null when it points
        /// elsewhere or to a file that is gone.
        /// </summary>
        public static string getPathContent(string urlFile)
        {
            try
            {
                string url = File.ReadAllLines(urlFile)
                    .Where(line => line.StartsWith("URL=", StringComparison.OrdinalIgnoreCase))
                    .Select(line => line.Substring(4).Trim())
                    .FirstOrDefault();
                Uri uri;
                if (url != null && Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile && File.Exists(uri.LocalPath))
                {
                    return uri.LocalPath;
                }
            }
            catch (Exception ex)
            {
                Log.Debug("iwPortable: unreadable shortcut " + urlFile, ex);
            }
            return null;
        }
    }
}
