/*
 * Stores three UTC timestamps as round-trip strings under one registry key, with read and write
 * helpers private to Logger that work like those of AutoUpdate; each property reads or writes the
 * registry on every access and caches nothing in memory.
 */
using System;
using System.Globalization;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    public static partial class WOptionsSettings
    {
        /// <summary>
        /// When the e-mail filing options were last sent to the cloud log, and the write times of
        /// the config files they were read from (UTC, under HKCU\Software\weldaVo\Work\10.0\Client\Logger;
        /// DateTime.MinValue when never set).
        /// </summary>
        public static class Logger
        {
            private const string Key = @"Software\weldaVo\Work\10.0\Client\Logger";

            public static DateTime LastCloudEMMPrintCachedTime
            {
                get => Read(nameof(LastCloudEMMPrintCachedTime));
                set => Write(nameof(LastCloudEMMPrintCachedTime), value);
            }

            public static DateTime LastCloudEMMConfigLocalFileCachedTime
            {
                get => Read(nameof(LastCloudEMMConfigLocalFileCachedTime));
                set => Write(nameof(LastCloudEMMConfigLocalFileCachedTime), value);
            }

            public static DateTime LastCloudEMMConfigRoamingFileCachedTime
            {
                get => Read(nameof(LastCloudEMMConfigRoamingFileCachedTime));
                set => Write(nameof(LastCloudEMMConfigRoamingFileCachedTime), value);
            }

            private static DateTime Read(string name)
            {
                // A missing, empty or malformed value gives DateTime.MinValue, so callers can
                // compare against it to mean never set; a parsed value is always of Utc kind.
                return DateTime.TryParse(RegistryHandler.GetStringValue(Key, name), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime value)
                    ? value
                    : DateTime.MinValue;
            }

            private static void Write(string name, DateTime value)
            {
                // Local or Unspecified times are converted to UTC before formatting, and the "o"
                // format keeps every tick, so Read returns the same instant that was written.
                RegistryHandler.SetStringValue(Key, name, value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
            }
        }
    }
}
