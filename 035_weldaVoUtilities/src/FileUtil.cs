/*
 * Static file helpers whose only shared state is the read-only extension table, so calls need no
 * set order. Copy, delete and size helpers catch their failures and return false or -1, logging a
 * warning on copy and delete failures. IsInUse probes a lock by opening the file exclusively.
 * WhoIsLocking asks the Restart Manager on Windows, or scans /proc file descriptors when /proc
 * exists. Registry and shell lookups read HKEY_CLASSES_ROOT and shell32 for an extension's program
 * and icon, through the native structs and imports declared at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace weldaVo.Utilities
{
    /// <summary>
    /// File checks and helpers used around document handling: existence, locks, sizes, temporary
    /// and supported files, and the program registered for an extension.
    /// </summary>
    public static class FileUtil
    {
        /// <summary>The results of <see cref="FileExists"/>.</summary>
        public static class FileExistsResult
        {
            public const int NotFound = 0;
            public const int Exists = 1;
        }

        /// <summary>
        /// Keys are lowercase fragments that IsFileTypeSupported matches as substrings of a
        /// lowercased application name. Every extension is lowercase with its leading dot, so
        /// lookups must lowercase and keep the dot.
        /// </summary>
        private static readonly Dictionary<string, string[]> SupportedExtensions = new Dictionary<string, string[]>
        {
            { "word", new[] { ".doc", ".docx", ".docm", ".dot", ".dotx", ".dotm", ".rtf", ".txt", ".odt", ".htm", ".html", ".mht", ".xml" } },
            { "excel", new[] { ".xls", ".xlsx", ".xlsm", ".xlsb", ".xlt", ".xltx", ".xltm", ".csv", ".ods" } },
            { "powerpoint", new[] { ".ppt", ".pptx", ".pptm", ".pot", ".potx", ".potm", ".pps", ".ppsx", ".ppsm", ".odp" } },
            { "visio", new[] { ".vsd", ".vsdx", ".vsdm", ".vss", ".vssx", ".vst", ".vstx" } },
            { "project", new[] { ".mpp", ".mpt" } },
        };

        /// <summary>1 when the file exists, 0 when it does not or the path is empty.</summary>
        public static int FileExists(string path)
        {
            // A null or empty path returns NotFound before File.Exists runs. File.Exists also
            // gives false for a path it cannot check, such as one without access, so NotFound does
            // not prove the file is absent.
            return !string.IsNullOrEmpty(path) && File.Exists(path) ? FileExistsResult.Exists : FileExistsResult.NotFound;
        }

        public static bool DeleteFile(string path)
        {
            try
            {
                // A missing file is not an error: nothing is deleted and the check below returns
                // true.
                if (File.Exists(path))
                {
                    // File.Delete throws on a read-only file, so the attributes are reset to
                    // Normal first.
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
                // Success is judged by the file being gone afterwards, checked again rather than
                // assumed.
                return !File.Exists(path);
            }
            catch (Exception ex)
            {
                // Failures such as a locked file or missing rights are logged and reported as
                // false, never thrown.
                Log.Warn(string.Format("cannot delete '{0}': {1}", path, ex.Message));
                return false;
            }
        }

        public static bool FileCopy(string source, string destination, bool overwrite)
        {
            try
            {
                // The destination's folder is created first, so copying into a new folder works; a
                // bare file name has no folder part and copies into the current directory.
                EnsureDirectoryExists(destination, true);
                // With overwrite false, an existing destination makes Copy throw, which ends as a
                // logged warning and false.
                File.Copy(source, destination, overwrite);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(string.Format("cannot copy '{0}' to '{1}': {2}", source, destination, ex.Message));
                return false;
            }
        }

        /// <summary>Creates the folder, or the folder of the file when isFilePath is set.</summary>
        public static void EnsureDirectoryExists(string path, bool isFilePath)
        {
            string folder = isFilePath ? Path.GetDirectoryName(path) : path;
            // An empty folder, as for a bare name like b.txt, means there is nothing to create.
            // CreateDirectory makes all missing parents and does nothing when the folder already
            // exists.
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>The size in bytes, or -1 when the file cannot be read.</summary>
        public static long FileSize(string path)
        {
            try
            {
                // Length throws for a missing file, and the constructor throws for an empty or
                // invalid path; each case becomes -1, so a negative result means unknown, not a
                // size.
                return new FileInfo(path).Length;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public static bool IsReadOnly(string path)
        {
            return File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0;
        }

        /// <summary>True when the file exists and cannot be opened for exclusive writing.</summary>
        public static bool IsInUse(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                // FileShare.None with read-write access fails while any other handle is open on
                // the file, which is how a lock by another program shows. The stream is closed
                // again at once.
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Access denied, as for a read-only file or missing rights, is not taken as a
                // lock, so such a file reports not in use.
                return false;
            }
            catch (IOException)
            {
                // A sharing violation, or any other IO error, counts as in use; other exception
                // types reach the caller.
                return true;
            }
        }

        /// <summary>Office owner files (~$name) and .tmp files.</summary>
        public static bool IsTempFile(string path)
        {
            // A null path gives a null name, which becomes empty so both checks below return
            // false.
            string name = Path.GetFileName(path) ?? string.Empty;
            // Any name starting with ~ matches, e.g. ~$Report.docx; the extension test ignores
            // case, so DATA.TMP matches too.
            return name.StartsWith("~", StringComparison.Ordinal) || string.Equals(Path.GetExtension(name), ".tmp", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsNumeric(string text)
        {
            // char.IsDigit accepts all Unicode decimal digits and no sign, point or space: "42" is
            // true, while "-1" and "" are false.
            return !string.IsNullOrEmpty(text) && text.All(char.IsDigit);
        }

        public static bool StringExists(string text, string value)
        {
            // An empty value returns false, although IndexOf would match it at 0; the match is
            // ordinal and ignores case.
            return !string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(value) && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>The file part of an OLE link id "C:\a.xlsx!Sheet1!R1C1".</summary>
        public static string JustFileOfLink(string linkId)
        {
            if (string.IsNullOrEmpty(linkId))
            {
                return linkId;
            }
            // The search for ! starts just after the last \ or /, so a ! inside folder names is
            // skipped. For C:\a.xlsx!Sheet1!R1C1 the last \ is at index 2, so the search starts at
            // 3 and finds ! at 9, giving C:\a.xlsx. With no separator the search starts at 0.
            int mark = linkId.IndexOf('!', Math.Min(linkId.Length, linkId.LastIndexOfAny(new[] { '\\', '/' }) + 1));
            return mark < 0 ? linkId : linkId.Substring(0, mark);
        }

        /// <summary>
        /// A rooted local path without parent references or invalid characters.
        /// </summary>
        public static bool IsPathSafe(string path)
        {
            // Blank text, an invalid path character or a relative path such as docs\a.txt is
            // refused first.
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(path))
            {
                return false;
            }
            // Paths starting with \\ are refused, as is any .. segment split on either separator,
            // e.g. C:\docs\..\x.txt; a segment like a..b passes.
            if (path.StartsWith(@"\\", StringComparison.Ordinal) || path.Split('\\', '/').Any(part => part == ".."))
            {
                return false;
            }
            return true;
        }

        /// <summary>Whether the Office application (its name, e.g. "Microsoft Word") opens the extension.</summary>
        public static bool IsFileTypeSupported(string applicationName, string extension, ref bool supported)
        {
            string app = (applicationName ?? string.Empty).ToLowerInvariant();
            // The extension must include its dot. The ref parameter and the return value always
            // carry the same result.
            supported = SupportedExtensions.Any(pair => app.Contains(pair.Key) && pair.Value.Contains((extension ?? string.Empty).ToLowerInvariant()));
            return supported;
        }

        /// <summary>
        /// A file for the recent list: not temporary (when asked), one of the extensions (when
        /// given), and created or written within the number of days before now.
        /// </summary>
        public static bool ShouldHandleLocalFile(FileInfo file, bool skipTempFiles, List<string> includeFilter, long numberOfDays, DateTime now)
        {
            if (file == null || !file.Exists || (skipTempFiles && IsTempFile(file.Name)))
            {
                return false;
            }
            // A null or empty filter lets every extension through. Entries may come with or
            // without the dot, so xlsx and .XLSX both match a file ending in .xlsx.
            if (includeFilter != null && includeFilter.Count > 0
                && !includeFilter.Any(ext => string.Equals(ext.StartsWith(".") ? ext : "." + ext, file.Extension, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            // The later of the creation and last write times counts, so a recently copied file
            // with an old write time still passes. Both are local times, so now must be local too.
            DateTime latest = file.CreationTime > file.LastWriteTime ? file.CreationTime : file.LastWriteTime;
            // Fractional days count: with numberOfDays 2, a file touched 1.5 days ago passes and
            // one touched 2.5 days ago does not.
            return (now - latest).TotalDays <= numberOfDays;
        }

        public static string GetTempFileName()
        {
            // Creates an empty file and returns its path; the caller owns deleting it.
            return Path.GetTempFileName();
        }

        /// <summary>"0 KB", "12 KB", "3.4 MB" or "1.2 GB", rounded up like Explorer's size column.</summary>
        public static string DeriveFileSizeString(long size)
        {
            if (size < 1024L * 1024)
            {
                // Below 1 MB the size rounds up to whole KB: 1500 bytes is 1.46 KB, shown as 2 KB,
                // and 0 stays 0 KB.
                return string.Format("{0:N0} KB", Math.Ceiling(size / 1024.0));
            }
            if (size < 1024L * 1024 * 1024)
            {
                // MB and GB keep one decimal with ordinary rounding: 5,000,000 bytes is 4.77 MB,
                // shown as 4.8 MB. The separators come from the current culture.
                return string.Format("{0:N1} MB", size / (1024.0 * 1024));
            }
            return string.Format("{0:N1} GB", size / (1024.0 * 1024 * 1024));
        }

        /// <summary>
        /// The command registered for the extension's verb (HKEY_CLASSES_ROOT), or only its
        /// program path; empty when none is registered.
        /// </summary>
        public static string GetExecFileAssociatedToExtension(string extension, string verb, bool executableOnly)
        {
            try
            {
                // The extension's key, e.g. .docx with its dot, holds a ProgID as its default
                // value.
                string progId = Registry.ClassesRoot.OpenSubKey(extension)?.GetValue(null) as string;
                string command = string.IsNullOrEmpty(progId) ? null
                    : Registry.ClassesRoot.OpenSubKey(progId + @"\shell\" + verb + @"\command")?.GetValue(null) as string;
                // With no command the result is empty; without executableOnly the whole command
                // line is returned, arguments included.
                if (string.IsNullOrEmpty(command) || !executableOnly)
                {
                    return command ?? string.Empty;
                }
                command = command.Trim();
                if (command.StartsWith("\""))
                {
                    // A quoted program path is the text inside the first pair of quotes:
                    // "C:\Program Files\App\app.exe" "%1" gives C:\Program Files\App\app.exe.
                    return command.Substring(1, command.IndexOf('"', 1) - 1);
                }
                int exe = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                // Unquoted, the result runs to the end of the first .exe and keeps any spaces
                // before it; without .exe, the first space-separated word is taken.
                return exe < 0 ? command.Split(' ')[0] : command.Substring(0, exe + 4);
            }
            catch (Exception ex)
            {
                Log.Warn(string.Format("no program for {0} {1}: {2}", extension, verb, ex.Message));
                return string.Empty;
            }
        }

        /// <summary>The shell's small icon for the extension, or null when there is none.</summary>
        public static Bitmap GetIconFromFileExtension(string extension)
        {
            try
            {
                var info = new SHFILEINFO();
                // With the use-file-attributes flag the shell looks only at the extension, so no
                // file needs to exist.
                IntPtr found = SHGetFileInfo(extension, 0x80 /* FILE_ATTRIBUTE_NORMAL */, ref info, (uint)Marshal.SizeOf(info),
                    0x100 | 0x1 | 0x10 /* SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES */);
                if (found == IntPtr.Zero || info.hIcon == IntPtr.Zero)
                {
                    return null;
                }
                // Icon.FromHandle does not own the handle, so ToBitmap copies the image before
                // DestroyIcon frees the handle. The caller owns the returned bitmap and must
                // dispose it.
                using (Icon icon = Icon.FromHandle(info.hIcon))
                {
                    Bitmap bitmap = icon.ToBitmap();
                    DestroyIcon(info.hIcon);
                    return bitmap;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // No shell here (Mono on Linux): callers show no icon.
                return null;
            }
        }

        /// <summary>
        /// The processes that hold the file open: asked of the Restart Manager on Windows, read
        /// from /proc elsewhere (Linux).
        /// </summary>
        public static List<Process> WhoIsLocking(string path)
        {
            var result = new List<Process>();
            string fullPath = Path.GetFullPath(path);
            // The presence of /proc picks the branch; without it the Restart Manager is asked.
            if (!Directory.Exists("/proc"))
            {
                if (RmStartSession(out uint session, 0, Guid.NewGuid().ToString()) != 0)
                {
                    return result;
                }
                try
                {
                    uint needed = 0, count = 0, reasons = 0;
                    RM_PROCESS_INFO[] infos = null;
                    // The first RmGetList, called without an array, only reports how many entries
                    // are needed. It answers ERROR_MORE_DATA when processes hold the file; any
                    // other result, such as 0 for none, leaves the list empty.
                    if (RmRegisterResources(session, 1, new[] { fullPath }, 0, null, 0, null) == 0
                        && RmGetList(session, out needed, ref count, null, ref reasons) == 234 /* ERROR_MORE_DATA */)
                    {
                        // The array is sized to the reported need. If more processes appear before
                        // the second call, that call does not return 0 and the list stays empty.
                        infos = new RM_PROCESS_INFO[needed];
                        count = needed;
                        if (RmGetList(session, out needed, ref count, infos, ref reasons) == 0)
                        {
                            foreach (RM_PROCESS_INFO info in infos.Take((int)count))
                            {
                                // A process that ended after the list was made makes
                                // GetProcessById throw ArgumentException, and that entry is
                                // skipped.
                                try { result.Add(Process.GetProcessById(info.Process.dwProcessId)); } catch (ArgumentException) { }
                            }
                        }
                    }
                }
                finally
                {
                    // The session is ended even when registering or listing fails.
                    RmEndSession(session);
                }
                return result;
            }
            foreach (string procDir in Directory.GetDirectories("/proc"))
            {
                // Only /proc entries named by a number are processes; all other entries are
                // skipped.
                if (!int.TryParse(Path.GetFileName(procDir), out int pid))
                {
                    continue;
                }
                try
                {
                    foreach (string fd in Directory.GetFiles(Path.Combine(procDir, "fd")))
                    {
                        // Each fd entry is a link to an open file, and its target must equal the
                        // full path exactly. The same file reached through another link does not
                        // match.
                        if (ReadLink(fd) == fullPath)
                        {
                            result.Add(Process.GetProcessById(pid));
                            // One open handle is enough to list the process, so the scan of its
                            // descriptors stops here.
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // Another user's process, or one that has ended.
                }
            }
            return result;
        }

        private static string ReadLink(string path)
        {
            var buffer = new byte[4096];
            int length = readlink(path, buffer, buffer.Length);
            // readlink returns the number of bytes written and adds no terminator, so only those
            // bytes are decoded. On error it returns -1, which gives null and matches no path.
            return length <= 0 ? null : System.Text.Encoding.UTF8.GetString(buffer, 0, length);
        }

        /// <summary>
        /// Native layout of a process id with its start time; the order and types of the fields
        /// must stay as they are for marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        /// <summary>
        /// Layout of one Restart Manager entry. The fixed string lengths set the element size that
        /// marshalling the array relies on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        /// <summary>
        /// Returns 0 on success and yields a session handle that RmEndSession must close.
        /// </summary>
        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames, uint nApplications,
            RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        /// <summary>
        /// Fills up to pnProcInfo entries and reports the needed count in pnProcInfoNeeded; with a
        /// null array it only reports the count.
        /// </summary>
        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
            [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// Receives the icon handle from SHGetFileInfo, which is also passed this struct's size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
    }
}
