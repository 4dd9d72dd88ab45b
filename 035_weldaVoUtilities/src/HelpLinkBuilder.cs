using System;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Links into the online help: the "HelpUrl" setting (default the cloud help site) with the
    /// topic and the user's UI language.
    /// </summary>
    public static class HelpLinkBuilder
    {
        private const string ClientKey = @"Software\weldaVo\Work\10.0\Client";
        private const string DefaultHelpUrl = "https://help.docs-cloud.example/work/desktop";

        public static string GetNativeFilePickerLearnMoreLink()
        {
            string baseUrl = RegistryHandler.GetStringValue(ClientKey, "HelpUrl", DefaultHelpUrl).TrimEnd('/');
            return string.Format("{0}/native-file-picker?lang={1}", baseUrl, Uri.EscapeDataString(Locale.GetUserDefaultUILanguageName()));
        }

        /// <summary>A topic (e.g. "Work_for_Office.html") of the online help.</summary>
        public static string GetHelpTopicLink(string topic)
        {
            string baseUrl = RegistryHandler.GetStringValue(ClientKey, "HelpUrl", DefaultHelpUrl).TrimEnd('/');
            return string.Format("{0}/{1}?lang={2}", baseUrl, Uri.EscapeDataString(topic ?? string.Empty), Uri.EscapeDataString(Locale.GetUserDefaultUILanguageName()));
        }

        /// <summary>The release notes of a version of the desktop client.</summary>
        public static string GetReleaseNotesLink(string version)
        {
            string baseUrl = RegistryHandler.GetStringValue(ClientKey, "HelpUrl", DefaultHelpUrl).TrimEnd('/');
            return string.Format("{0}/release-notes?version={1}&lang={2}", baseUrl, Uri.EscapeDataString(version ?? string.Empty), Uri.EscapeDataString(Locale.GetUserDefaultUILanguageName()));
        }
    }
}
