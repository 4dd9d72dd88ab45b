using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// <para>The WDesktopInweldaVor class provides access methods for desktop.ini file.</para>
    /// <para>Wrapper Class for accessing desktop.ini file for writing and reading data.
    /// This class provides necessary methods for creating, accessing and deleting of alternate
    /// streams in desktop.ini</para>
    /// </summary>
    [ComVisible(true)]
    [Guid("CADE7A7E-BFA7-480C-8CCD-CA2802DF6166")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Com.weldaVo.iwCommandUtilities.WDesktopInweldaVor")]
    public class WDesktopInweldaVor
    {
        protected const string DESKTOP_INI = "desktop.ini";
        protected const string KEY_PROFILE = "prf";

        /// <summary>
        /// <para>This method is used to write an alternate data stream.</para>
        /// The method can be accessed like: WDesktopInweldaVor.WriteAlternateStream(fullFolderPath, altStreamName,prfText);
        /// </summary>
        public static void WriteAlternateStream(string folderPath, string altStreamName, string prfText)
        {
            string sFilePath = Path.Combine(folderPath, DESKTOP_INI);

            if (FileUtil.FileExists(sFilePath) == 1)
            {
                // Attributes are reset to Normal first, since opening a hidden or system file with
                // FileMode.Create can throw UnauthorizedAccessException.
                File.SetAttributes(sFilePath, FileAttributes.Normal);
            }

            // The file is created only when absent, so an existing desktop.ini keeps
            // any other sections it held.
            if (FileUtil.FileExists(sFilePath) != 1)
            {
                using (BinaryWriter bWriter = new BinaryWriter(File.Open(sFilePath, FileMode.Create)))
                {
                    // Writing the UTF-16 little-endian byte order mark to an empty file makes the
                    // profile API below store the section in Unicode instead of ANSI.
                    bWriter.Write((byte)0xFF);
                    bWriter.Write((byte)0xFE);
                }
            }

            VelveMexNativeMethods.WritePrivateProfileString(altStreamName, KEY_PROFILE, prfText, sFilePath);

            if (FileUtil.FileExists(sFilePath) == 1)
            {
                // Marking the file as System sets only that attribute, replacing any others.
                File.SetAttributes(sFilePath, FileAttributes.System);
            }
        }

        /// <summary>
        /// <para>This method is used to read an alternate data stream.</para>
        /// The method can be accessed like: WDesktopInweldaVor.ReadAlternateStream(fullSubFolderPath, altStreamName);
        /// </summary>
        public static StringBuilder ReadAlternateStream(string folderPath, string altStreamName)
        {
            const int ARRAY_SIZE = 4096;
            char[] prfText = new char[ARRAY_SIZE];
            string sFilePath = Path.Combine(folderPath, DESKTOP_INI);

            // A return of 0 means nothing was copied, for a missing file, a missing key or an
            // empty value alike, so all three give null.
            if (VelveMexNativeMethods.GetPrivateProfileString(altStreamName, KEY_PROFILE, "", prfText, ARRAY_SIZE, sFilePath) == 0)
            {
                return null;
            }

            // The buffer is zero-filled, so trailing nulls past the copied text are trimmed.
            StringBuilder textOut = new StringBuilder(new string(prfText).Trim('\0'));
            return textOut;
        }
    }
}
