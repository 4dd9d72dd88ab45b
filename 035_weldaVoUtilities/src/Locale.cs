using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace weldaVo.Utilities
{
    /// <summary>
    /// The UI language: the one chosen in the client settings ("Locale" under the common client
    /// key, e.g. "de-DE"), or the user's Windows UI language.
    /// </summary>
    public static class Locale
    {
        private const string ClientKey = @"Software\weldaVo\Work\10.0\Client\Common";

        /// <summary>The configured culture, or null when none (or an unknown one) is set.</summary>
        public static CultureInfo CustomUICulture
        {
            get
            {
                string name = RegistryHandler.GetStringValue(ClientKey, "Locale", null);
                if (string.IsNullOrWhiteSpace(name))
                {
                    return null;
                }
                try
                {
                    return CultureInfo.GetCultureInfo(name.Trim());
                }
                catch (CultureNotFoundException)
                {
                    Log.Warn("unknown locale in settings: " + name);
                    return null;
                }
            }
        }

        /// <summary>The user's UI language name, e.g. "en-US".</summary>
        public static string GetUserDefaultUILanguageName()
        {
            try
            {
                return new CultureInfo(GetUserDefaultUILanguage()).Name;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is CultureNotFoundException)
            {
                return CultureInfo.CurrentUICulture.Name;
            }
        }

        [DllImport("kernel32.dll")]
        private static extern ushort GetUserDefaultUILanguage();
    }
}
