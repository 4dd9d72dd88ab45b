using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Reads one server option, e.g. ("Outlook", "SecureSend.DefaultExpirationInDays"), from a
    /// server's option groups; a missing group, key or value gives the default.
    /// </summary>
    public static class WOptionsManager
    {
        public static string GetOptionValue(IWOptions options, string optionName, string optionKey, string defaultValue)
        {
            string value = options?.ItemByName(optionName)?.OptionNameValueCollection?.ValueByName(optionKey);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public static int GetOptionValueAsInt(IWOptions options, string optionName, string optionKey, int defaultValue)
        {
            return int.TryParse(GetOptionValue(options, optionName, optionKey, null), out int value) ? value : defaultValue;
        }

        /// <summary>"true"/"false" in any case, or a number (non-zero is true).</summary>
        public static bool GetOptionValueAsBoolean(IWOptions options, string optionName, string optionKey, bool defaultValue)
        {
            string value = GetOptionValue(options, optionName, optionKey, null);
            if (bool.TryParse(value, out bool flag))
            {
                return flag;
            }
            return int.TryParse(value, out int number) ? number != 0 : defaultValue;
        }
    }
}
