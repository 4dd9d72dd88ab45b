using System;
using System.Collections.Generic;
using System.IO;
using weldaVo.IWInterfaces;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Saves copies of documents in the user's Downloads folder, as a browser download would
    /// (a name already taken gets " (n)"); the copies are not local copies of the documents.
    /// The paths are the extended data.
    /// </summary>
    public class WWebDownloadCmd : WDocumentCommand
    {
        protected override void Run(IList<IWDocument> documents)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            var paths = new List<string>();
            foreach (IWDocument document in documents)
            {
                paths.Add(Download(document, FreePath(folder, CopyName(document)), false));
            }
            SetExtendedData(paths);
        }

        internal static string FreePath(string folder, string fileName)
        {
            string path = Path.Combine(folder, fileName);
            for (int n = 1; File.Exists(path); n++)
            {
                path = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(fileName)} ({n}){Path.GetExtension(fileName)}");
            }
            return path;
        }
    }
}
