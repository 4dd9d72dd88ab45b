using System.Collections.Generic;

namespace iwZipHttpServer
{
    public static class FilesToDownload
    {
        /// <summary>
        /// Filenames listed in this list will be downloaded using the relative path mentioned. The '{0}' is formatted by String.Format to contain the right value
        /// </summary>
        private static readonly string[] filesToDownload = new string[]
        {
            "{0}",// versions 1.0.4 and later
            @"work/web/downloads/{0}"// versions 1.0.2 and 1.0.3 used this
        };

        /// <summary>
        /// Gets the filenames to download
        /// </summary>
        public static string[] GetFilenamesToDownload()
        {
            List<string> result = new List<string>();

            // When no zip is installed the result is empty. Example: "wrclient-latest1.0.7.zip"
            // gives that name and "work/web/downloads/wrclient-latest1.0.7.zip", in array order.
            string zipFilename = InstalledZipFile.ZipFilename;
            if (!string.IsNullOrEmpty(zipFilename))
            {
                foreach (string filenameToDownload in filesToDownload)
                {
                    result.Add(string.Format(filenameToDownload, zipFilename));
                }
            }

            return result.ToArray();
        }
    }
}
