// Stand-in data: the folder.json of one mail folder in the file-backed mailbox.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Interop.MIVONOR
{
    /// <summary>
    /// One mail folder: entry ID, display name, type (1 generic, 2 search), which standard folder
    /// it is, and for a search folder its criteria.
    /// </summary>
    internal class FolderRecord
    {
        internal const int GenericFolder = 1;
        internal const int SearchFolder = 2;

        public string EntryId;
        public string Name;
        public int FolderType = GenericFolder;
        [JsonConverter(typeof(StringEnumConverter))]
        public MAPIExDefaultFolders? DefaultFolder;
        public SearchCriteria Search;

        [JsonIgnore]
        internal string Dir;
    }
}
