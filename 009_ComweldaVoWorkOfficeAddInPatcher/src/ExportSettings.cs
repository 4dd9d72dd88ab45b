/*
 * Converts between registry strings and typed option values. Read parses a stored string back into
 * the type of its fallback, and Write stores any value as invariant-culture text.
 */
using System;
using Microsoft.Win32;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>Reads and writes a host's own export options beside PersistParams' ones, as strings like those.</summary>
    internal static class ExportSettings
    {
        public static T Read<T>(RegistryKey key, string name, T fallback)
        {
            // A null key, a missing value, or a value that is not a string, such as a DWORD, all
            // return fallback.
            if (!(key?.GetValue(name) is string text))
                return fallback;
            try
            {
                // Enums parse by name; other types use invariant culture, so "True" gives true.
                // Only format and argument errors fall back; an overflowing number still throws.
                return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text) : (T)Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
            {
                return fallback;
            }
        }

        public static void Write(RegistryKey key, string name, object value)
        {
            // Invariant culture means Read parses the same text back whatever the user's locale.
            key.SetValue(name, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
