using System.Collections.Generic;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.SearchPanel;

namespace weldaVo.iwFilePicker
{
    /// <summary>The names the usage events give to search types, search keywords and navigation buttons.</summary>
    public static class FilePickerSegmentConstants
    {
        public static readonly Dictionary<SearchType, string> TabBarSearchItem = new Dictionary<SearchType, string>
        {
            { SearchType.Documents, "documents" },
            { SearchType.Emails, "emails" },
            { SearchType.Docs_And_Emails, "documents and emails" },
            { SearchType.Workspaces, "workspaces" },
            { SearchType.Folders, "folders" },
            { SearchType.Clients, "clients" }
        };

        /// <summary>The views a search tab shows, as the active-view events name them.</summary>
        public static readonly Dictionary<SearchType, string> TabBarCustomSearchItem = new Dictionary<SearchType, string>
        {
            { SearchType.Documents, "Document Search" },
            { SearchType.Emails, "Email Search" },
            { SearchType.Docs_And_Emails, "Document and Email Search" },
            { SearchType.Workspaces, "Workspace Search" },
            { SearchType.Folders, "Folder Search" },
            { SearchType.Clients, "Client Search" }
        };

        /// <summary>The keywords of the quick search text, in the order they are looked for.</summary>
        public static readonly string[] SearchTerms = { FilePickerConstants.Title + ":", FilePickerConstants.KeyWord + ":", FilePickerConstants.Subject + ":", "@", "#" };

        /// <summary>The field each keyword searches.</summary>
        public static readonly Dictionary<string, string> Terms = new Dictionary<string, string>
        {
            { FilePickerConstants.Title + ":", FilePickerConstants.Name },
            { FilePickerConstants.KeyWord + ":", FilePickerConstants.Anywhere },
            { FilePickerConstants.Subject + ":", FilePickerConstants.Subject },
            { "@", FilePickerConstants.Owner },
            { "#", FilePickerConstants.DocumentNumber }
        };

        /// <summary>The navigation buttons by their tooltips.</summary>
        public static readonly Dictionary<string, string> NavigationArrowKey = new Dictionary<string, string>
        {
            { LocalizableResources.Back, "back" },
            { LocalizableResources.Forward, "forward" },
            { LocalizableResources.NATIVE_FILE_PICKER_UP_LABEL, "up" }
        };
    }
}
