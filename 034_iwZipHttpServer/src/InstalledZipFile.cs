using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace iwZipHttpServer
{
    public static class InstalledZipFile
    {
        private static string GetInstallPath()
        {
            // CodeBase is a file URI. Unescaping turns sequences such as %20 back into path
            // characters before the directory is taken.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(System.Uri.UnescapeDataString(uri.Path));
        }

            /// <summary>
            /// Looks through all the files in the microserver installation folder and returns the one which starts with 'wrclient-latest'.
            /// There should be only one if someone doesn't mess up the microservice installation folder
            /// </summary>
            public static string ZipFilename
            {
                get
                {
                    // The folder is scanned on every access and nothing is cached. With several
                    // matches, whichever the file system lists first wins.
                    var zipFileNames = Directory.EnumerateFiles(GetInstallPath(), "wrclient-latest*.zip", SearchOption.TopDirectoryOnly);

                    return zipFileNames.Any() ? Path.GetFileName(zipFileNames.First()) : null;
                }
            }

            /// <summary>
            /// Extracts the version number from the zip file. Returns null if unable to extract one. Example return value : 1.0.7
            /// </summary>
            public static System.Version WebAppVersion
            {
                get
                {
                    System.Version version = null;
                    string zipFilename = ZipFilename;

                    // Strips the 15-character prefix and ".zip". "wrclient-latest1.0.7.zip" is 24
                    // long, and 24-4-15=5 gives "1.0.7". A null name or an unparsable remainder
                    // yields null.
                    System.Version.TryParse(zipFilename?.Substring(@"wrclient-latest".Length, zipFilename.Length - 4 - @"wrclient-latest".Length), out version);

                    return version;
                }
            }
    }
}
