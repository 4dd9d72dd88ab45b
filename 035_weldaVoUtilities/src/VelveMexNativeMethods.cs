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
                List<KeyValuePair<string, List<KeyValuePair<string, string>>>> ini = ReadIni(filePath, out _);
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
                    List<KeyValuePair<string, List<KeyValuePair<string, string>>>> ini = ReadIni(filePath, out Encoding encoding);
                    int index = ini.FindIndex(s => Same(s.Key, section));
                    if (key == null)
                    {
                        if (index >= 0) ini.RemoveAt(index);
                    }
                    else
                    {
                        if (index < 0)
                        {
                            ini.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(section, new List<KeyValuePair<string, string>>()));
                            index = ini.Count - 1;
                        }
                        List<KeyValuePair<string, string>> entries = ini[index].Value;
                        int at = entries.FindIndex(e => Same(e.Key, key));
                        if (at >= 0) entries.RemoveAt(at);
                        if (value != null) entries.Insert(at >= 0 ? at : entries.Count, new KeyValuePair<string, string>(key, value));
                    }
                    var text = new StringBuilder();
                    foreach (var s in ini)
                    {
                        text.Append('[').Append(s.Key).Append(']').Append("\r\n");
                        foreach (var e in s.Value) text.Append(e.Key).Append('=').Append(e.Value).Append("\r\n");
                    }
                    File.WriteAllText(filePath, text.ToString(), encoding);
                    return 1;
                }
                catch (Exception writeEx) when (writeEx is IOException || writeEx is UnauthorizedAccessException)
                {
                    return 0;
                }
            }
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>The sections in file order; UTF-16 when the file starts with its byte order mark.</summary>
        private static List<KeyValuePair<string, List<KeyValuePair<string, string>>>> ReadIni(string filePath, out Encoding encoding)
        {
            var ini = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
            encoding = new UTF8Encoding(false);
            if (!File.Exists(filePath))
            {
                return ini;
            }
            byte[] bytes = File.ReadAllBytes(filePath);
            if (bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE)
            {
                encoding = Encoding.Unicode;
            }
            List<KeyValuePair<string, string>> current = null;
            using (var reader = new StreamReader(new MemoryStream(bytes), encoding, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        current = new List<KeyValuePair<string, string>>();
                        ini.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(line.Substring(1, line.Length - 2).Trim(), current));
                    }
                    else if (current != null && line.IndexOf('=') > 0 && !line.StartsWith(";"))
                    {
                        int eq = line.IndexOf('=');
                        current.Add(new KeyValuePair<string, string>(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
                    }
                }
            }
            return ini;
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
