using System;
using Microsoft.Office.Interop.Word;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>Starts the Office programs the commands automate, by their registered ProgIDs.</summary>
    internal static class WOfficeApplications
    {
        /// <summary>Word, started invisibly; an error when it is not installed.</summary>
        public static Application StartWord()
        {
            Type type = VelveMexType.GetTypeFromProgID("Word.Application") ?? throw new NotSupportedException("Word is not installed");
            var word = (Application)VelveMexActivator.CreateInstance(type);
            word.Visible = false;
            return word;
        }

        /// <summary>Whether Word opens files of the extension.</summary>
        public static bool IsWordFile(string extension)
        {
            switch ((extension ?? string.Empty).TrimStart('.').ToLowerInvariant())
            {
                case "doc":
                case "docx":
                case "docm":
                case "dot":
                case "dotx":
                case "rtf":
                    return true;
                default:
                    return false;
            }
        }
    }
}
