using System;
using System.IO;
using System.Xml.XPath;

namespace weldaVo.iwObjects
{
    public static partial class WOptionsSettings
    {
        /// <summary>The file picker's settings: the NativeFilePickerSettings of the user's options file (imWorkOptions.xml).</summary>
        public static class NativeFilePicker
        {
            public static string ConfigFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "weldaVo", "Work", "Configs", "imWorkOptions.xml");

            /// <summary>The options file to query, or null when there is none or it is not XML.</summary>
            /// <summary>Whether the Office file dialogs are used instead of the client's picker ("NativeFilePicker" option, "Enabled").</summary>
            public static bool TurnedOn => WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "NativeFilePicker", "Enabled", false);

            public static XPathNavigator GetXPathNavigator()
            {
                try
                {
                    return File.Exists(ConfigFilePath) ? new XPathDocument(ConfigFilePath).CreateNavigator() : null;
                }
                catch (Exception e) when (e is IOException || e is System.Xml.XmlException || e is UnauthorizedAccessException)
                {
                    return null;
                }
            }
        }
    }
}
