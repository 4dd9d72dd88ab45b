/*
 * Keeps the agent's update state: the countdown is read from the server's options on each access,
 * while the due date, what's-new address and last install time are strings under one registry key
 * shared by AutoUpdate and Installer, written as round-trip UTC text.
 */
using System;
using System.Globalization;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    public static partial class WOptionsSettings
    {
        /// <summary>
        /// The agent's update settings: the forced-update countdown the server sets (option
        /// workagent/UpdateCountdownInDays) and the due date it fixed (UTC, under
        /// HKCU\Software\weldaVo\WorkAgent\AutoUpdate; DateTime.MinValue when none).
        /// </summary>
        public static class AutoUpdate
        {
            public const string Key = @"Software\weldaVo\WorkAgent\AutoUpdate";

            /// <summary>
            /// Null when the option is missing or not an integer, e.g. "14" gives 14 and "two
            /// weeks" gives null.
            /// </summary>
            public static int? UpdateCountdownInDays =>
                int.TryParse(WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "workagent", "UpdateCountdownInDays", null), out int days) ? days : (int?)null;

            public static DateTime CachedUpdateDueDate
            {
                get => ReadTime(Key, nameof(CachedUpdateDueDate));
                set => WriteTime(Key, nameof(CachedUpdateDueDate), value);
            }

            public static void RemoveCachedUpdateDueDate() => RegistryHandler.DeleteStringValue(Key, nameof(CachedUpdateDueDate));
        }

        /// <summary>What the last install of the client brought (its what's-new page) and when it ran.</summary>
        public static class Installer
        {
            public static string WhatIsNew
            {
                get => RegistryHandler.GetStringValue(AutoUpdate.Key, nameof(WhatIsNew));
                set => RegistryHandler.SetStringValue(AutoUpdate.Key, nameof(WhatIsNew), value);
            }

            public static DateTime LastInstallTime
            {
                get => ReadTime(AutoUpdate.Key, nameof(LastInstallTime));
                set => WriteTime(AutoUpdate.Key, nameof(LastInstallTime), value);
            }
        }

        private static DateTime ReadTime(string key, string name)
        {
            // AssumeUniversal with AdjustToUniversal returns a Utc-kind value, so text written by
            // WriteTime reads back unchanged; missing or malformed text gives DateTime.MinValue.
            return DateTime.TryParse(RegistryHandler.GetStringValue(key, name), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime value)
                ? value
                : DateTime.MinValue;
        }

        private static void WriteTime(string key, string name, DateTime value)
        {
            // Converts to UTC first: a local 10:00 at UTC+2 is stored as ...T08:00:00.0000000Z; a
            // value of Unspecified kind is treated as local.
            RegistryHandler.SetStringValue(key, name, value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
        }
    }
}
