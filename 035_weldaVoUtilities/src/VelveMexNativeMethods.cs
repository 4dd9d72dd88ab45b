using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Window activation and INI-file calls of Windows. Where kernel32/user32 are missing (Mono
    /// on Linux) the window calls do nothing and the INI calls read and write the file in managed
    /// code with the same results.
    /// </summary>
    public static class VelveMexNativeMethods
    {
        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            try { return NativeSetForegroundWindow(hWnd); }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException) { return false; }
        }

        public static bool AllowSetForegroundWindow(uint processId)
        {
            try { return NativeAllowSetForegroundWindow(processId); }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException) { return false; }
        }

        public static uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId)
        {
            try { return NativeGetWindowThreadProcessId(hWnd, out processId); }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException) { processId = 0; return 0; }
        }

        /// <summary>
        /// Copies the value of key in section (or, with a null section, all section names; with a
        /// null key, all key names of the section, each ending in '\0') into buffer; the default
        /// when the key is missing. Returns the number of characters copied.
        /// </summary>
        public static int GetPrivateProfileString(string section, string key, string defaultValue, char[] buffer, int size, string filePath)
        {
            try
            {
                return NativeGetPrivateProfileString(section, key, defaultValue, buffer, size, filePath);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                List<KeyValuePair<string, List<KeyValuePair<string, string>>>> ini = ReadIni(filePath);
                string text;
                if (section == null)
                {
                    text = string.Concat(ini.Select(s => s.Key + "\0"));
                }
                else
                {
                    var entries = ini.FirstOrDefault(s => Same(s.Key, section)).Value;
                    text = key == null ? string.Concat((entries ?? new List<KeyValuePair<string, string>>()).Select(e => e.Key + "\0"))
                        : entries?.FirstOrDefault(e => Same(e.Key, key)).Value ?? defaultValue ?? string.Empty;
                }
                int count = Math.Min(text.Length, Math.Max(0, size - 1));
                text.CopyTo(0, buffer, 0, count);
                if (count < buffer.Length)
                {
                    buffer[count] = '\0';
                }
                return count;
            }
        }

        /// <summary>
        /// Sets key in section (a null value removes the key, a null key the section). Returns
        /// nonzero on success.
        /// </summary>
        public static int WritePrivateProfileString(string section, string key, string value, string filePath)
        {
            try
            {
                return NativeWritePrivateProfileString(section, key, value, filePath) ? 1 : 0;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                try
                {
                    // The file is edited line by line, so lines outside the changed key (those
                    // before the first section, comments) stay as they are, as on Windows.
                    List<string> lines = ReadLines(filePath, out Encoding encoding);
                    int start = lines.FindIndex(l => SectionOf(l) is string name && Same(name, section));
                    int end = start < 0 ? lines.Count : lines.FindIndex(start + 1, l => SectionOf(l) != null);
                    end = end < 0 ? lines.Count : end;
                    int at = start < 0 ? -1 : lines.FindIndex(start + 1, end - start - 1, l => Same(KeyOf(l), key));
                    if (key == null)
                    {
                        if (start >= 0) lines.RemoveRange(start, end - start);
                    }
                    else if (at >= 0)
                    {
                        if (value == null) lines.RemoveAt(at);
                        else lines[at] = key + "=" + value;
                    }
                    else if (value != null)
                    {
                        if (start < 0)
                        {
                            lines.Add("[" + section + "]");
                            start = lines.Count - 1;
                            end = lines.Count;
                        }
                        while (end > start + 1 && lines[end - 1].Trim().Length == 0) end--;
                        lines.Insert(end, key + "=" + value);
                    }
                    File.WriteAllText(filePath, string.Concat(lines.Select(l => l + "\r\n")), encoding);
                    return 1;
                }
                catch (Exception writeEx) when (writeEx is IOException || writeEx is UnauthorizedAccessException)
                {
                    return 0;
                }
            }
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>The sections in file order.</summary>
        private static List<KeyValuePair<string, List<KeyValuePair<string, string>>>> ReadIni(string filePath)
        {
            var ini = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
            List<KeyValuePair<string, string>> current = null;
            foreach (string line in ReadLines(filePath, out _))
            {
                if (SectionOf(line) != null)
                {
                    current = new List<KeyValuePair<string, string>>();
                    ini.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(SectionOf(line), current));
                }
                else if (current != null && KeyOf(line) != null)
                {
                    current.Add(new KeyValuePair<string, string>(KeyOf(line), line.Substring(line.IndexOf('=') + 1).Trim()));
                }
            }
            return ini;
        }

        /// <summary>The lines of the file (none when it is missing); UTF-16 when it starts with its byte order mark.</summary>
        private static List<string> ReadLines(string filePath, out Encoding encoding)
        {
            var lines = new List<string>();
            encoding = new UTF8Encoding(false);
            if (!File.Exists(filePath))
            {
                return lines;
            }
            byte[] bytes = File.ReadAllBytes(filePath);
            if (bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE)
            {
                encoding = Encoding.Unicode;
            }
            using (var reader = new StreamReader(new MemoryStream(bytes), encoding, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }
            return lines;
        }

        /// <summary>The section a "[name]" line opens, else null.</summary>
        private static string SectionOf(string line)
        {
            line = line.Trim();
            return line.StartsWith("[") && line.EndsWith("]") ? line.Substring(1, line.Length - 2).Trim() : null;
        }

        /// <summary>The key of a "key=value" line, else null (comments too).</summary>
        private static string KeyOf(string line)
        {
            line = line.Trim();
            return line.IndexOf('=') > 0 && !line.StartsWith(";") ? line.Substring(0, line.IndexOf('=')).Trim() : null;
        }

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool NativeSetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "AllowSetForegroundWindow")]
        private static extern bool NativeAllowSetForegroundWindow(uint processId);

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern uint NativeGetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringW", CharSet = CharSet.Unicode)]
        private static extern int NativeGetPrivateProfileString(string section, string key, string defaultValue, [Out] char[] buffer, int size, string filePath);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileStringW", CharSet = CharSet.Unicode)]
        private static extern bool NativeWritePrivateProfileString(string section, string key, string value, string filePath);
    }
}
