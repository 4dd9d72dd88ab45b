/*
 * Wraps registry access in static typed getters and setters. Every read goes through Read, which
 * opens the subkey read-only, returns the raw object or null, and swallows any exception. Each
 * getter keeps that result only when its runtime type matches (string or int) and otherwise
 * returns the caller's default. Writes go through Write, which creates the subkey path as needed
 * and logs rather than throws on failure. Root keys opened from a hive are disposed when the call
 * returns.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Reads and writes registry values. Paths without a root are under HKEY_CURRENT_USER; a
    /// missing key or value, or a value of another kind, gives the default.
    /// </summary>
    public static class RegistryHandler
    {
        /// <summary>
        /// The hive is HKEY_CURRENT_USER and the default is null, so a caller can chain another
        /// hive with ??, as the settings readers do.
        /// </summary>
        public static string GetStringValue(string key, string name, string defaultValue = null)
            => GetStringValue(Registry.CurrentUser, key, name, defaultValue);

        public static string GetStringValue(RegistryHive hive, string key, string name, string defaultValue = null)
            => GetStringValue(hive, RegistryView.Default, key, name, defaultValue);

        /// <summary>
        /// RegistryView.Default lets the process bitness pick the 32- or 64-bit view; pass
        /// Registry64 or Registry32 to read the other one.
        /// </summary>
        public static string GetStringValue(RegistryHive hive, RegistryView view, string key, string name, string defaultValue = null)
        {
            using (RegistryKey root = RegistryKey.OpenBaseKey(hive, view))
            {
                return GetStringValue(root, key, name, defaultValue);
            }
        }

        /// <summary>
        /// Only a value that comes back as a string counts: REG_SZ, or REG_EXPAND_SZ with its
        /// variables already expanded by GetValue. A REG_MULTI_SZ comes back as string[] and gives
        /// the default.
        /// </summary>
        public static string GetStringValue(RegistryKey root, string key, string name, string defaultValue = null)
            => Read(root, key, name) is string value ? value : defaultValue;

        /// <summary>
        /// A null value is stored as an empty string, since SetValue rejects null.
        /// </summary>
        public static void SetStringValue(string key, string name, string value)
            => Write(Registry.CurrentUser, key, name, value ?? string.Empty, RegistryValueKind.String);

        public static void DeleteStringValue(string key, string name)
        {
            using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(key, true))
            {
                // The key is opened writable. A missing key leaves subKey null and nothing
                // happens, and false tells DeleteValue not to throw when the value is absent.
                subKey?.DeleteValue(name, false);
            }
        }

        public static int GetDWORDValue(string key, string name, int defaultValue)
            => GetDWORDValue(Registry.CurrentUser, key, name, defaultValue);

        /// <summary>
        /// A QWORD comes back as long and so gives the default, like any other non-DWORD kind.
        /// </summary>
        public static int GetDWORDValue(RegistryKey root, string key, string name, int defaultValue)
            => Read(root, key, name) is int value ? value : defaultValue;

        /// <summary>The DWORD value, or null when the key or value is missing or not a DWORD.</summary>
        public static uint? GetDWORDValueEx(RegistryKey root, string key, string name)
            => Read(root, key, name) is int value ? unchecked((uint)value) : (uint?)null;

        public static void SetDWORDValue(string key, string name, int value)
            => SetDWORDValue(Registry.CurrentUser, key, name, value);

        public static void SetDWORDValue(RegistryKey root, string key, string name, int value)
            => Write(root, key, name, value, RegistryValueKind.DWord);

        public static List<string> GetValueNames(RegistryHive hive, string key)
        {
            using (RegistryKey root = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey subKey = root.OpenSubKey(key, false))
            {
                // A missing key gives an empty list, not null.
                return new List<string>(subKey?.GetValueNames() ?? new string[0]);
            }
        }

        public static List<string> GetSubKeyNames(RegistryHive hive, RegistryView view, string key)
        {
            using (RegistryKey root = RegistryKey.OpenBaseKey(hive, view))
            using (RegistryKey subKey = root.OpenSubKey(key, false))
            {
                return new List<string>(subKey?.GetSubKeyNames() ?? new string[0]);
            }
        }

        private static object Read(RegistryKey root, string key, string name)
        {
            try
            {
                using (RegistryKey subKey = root.OpenSubKey(key, false))
                {
                    return subKey?.GetValue(name);
                }
            }
            catch (Exception)
            {
                // Log reads its level through here, so a failed read is not logged.
                return null;
            }
        }

        private static void Write(RegistryKey root, string key, string name, object value, RegistryValueKind kind)
        {
            try
            {
                using (RegistryKey subKey = root.CreateSubKey(key))
                {
                    // CreateSubKey opens the path for writing and creates every missing level, so
                    // the first write to a new path succeeds.
                    subKey.SetValue(name, value, kind);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller gets no sign that the value was not stored.
                Log.Error(string.Format("registry write {0}\\{1}\\{2} failed: {3}", root.Name, key, name, ex.Message));
            }
        }
    }
}
