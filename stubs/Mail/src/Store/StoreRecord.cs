// Stand-in data: the store.json of one message store in the file-backed mailbox.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Interop.MIVONOR
{
    /// <summary>
    /// One message store: its entry ID, display name, owner (the session's current user when this
    /// is the default store), store type and the distribution lists the owner belongs to. Every
    /// field may be left out of a seeded store.json.
    /// </summary>
    internal class StoreRecord
    {
        public string EntryId;
        public string DisplayName;
        public string OwnerName;
        public string OwnerSmtpAddress;
        public string OwnerEmailAddress;
        [JsonConverter(typeof(StringEnumConverter))]
        public MXStoreTypes StoreType = MXStoreTypes.MX_PRIMARY_STORE;
        public bool IsDefault;
        public List<string> DistListsOfMember = new List<string>();

        [JsonIgnore]
        internal string Dir;
    }
}
