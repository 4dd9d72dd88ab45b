/*
 * Loads the embedded images each time a property is read. The file name is appended to the
 * manifest prefix "dalveMex.Properties.Images.", and the stream is turned into a new Icon or
 * Bitmap. Each read therefore gives a fresh object that the caller owns.
 */
using System.Drawing;
using System.Globalization;
using System.IO;

namespace dalveMex.Properties
{
    /// <summary>
    /// The filing core's images: the progress window's title icons (Images/*.ico) and its
    /// loader picture, embedded in the assembly. Culture is the culture the resources follow.
    /// </summary>
    public static class Resources
    {
        public static CultureInfo Culture { get; set; }

        public static Icon FilingProgressCollecting => GetIcon(nameof(FilingProgressCollecting));

        public static Icon FilingProgressUpload => GetIcon(nameof(FilingProgressUpload));

        public static Icon FilingProgressFiling => GetIcon(nameof(FilingProgressFiling));

        public static Icon FilingProgressCreatingTasks => GetIcon(nameof(FilingProgressCreatingTasks));

        public static Icon FilingProgressComplete_White => GetIcon(nameof(FilingProgressComplete_White));

        public static Icon FilingProgressComplete_Grey => GetIcon(nameof(FilingProgressComplete_Grey));

        public static Bitmap FilingProgress_loader_16
        {
            get
            {
                using (Stream stream = Open("FilingProgress_loader_16.bmp"))
                {
                    // The inner Bitmap reads from the stream, which closes on leaving the using
                    // block; copying it into a second Bitmap gives an image that no longer needs
                    // the stream.
                    return new Bitmap(new Bitmap(stream));
                }
            }
        }

        private static Icon GetIcon(string sName)
        {
            using (Stream stream = Open(sName + ".ico"))
            {
                return new Icon(stream);
            }
        }

        private static Stream Open(string sFile)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("dalveMex.Properties.Images." + sFile);
        }
    }
}
