// Stand-in data: the restriction a search folder of the file-backed mailbox keeps in its folder.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Interop.MIVONOR
{
    /// <summary>
    /// A search folder's restriction, evaluated over the messages under the scope folder: a
    /// message is selected when it is no older than DaysBack days (0: any age; a message without
    /// dates always passes), every clause of All holds, and at least one of Any holds when Any is
    /// not empty. Messages in the standard folders listed in ExcludeDefaultFolders are left out.
    /// </summary>
    internal class SearchCriteria
    {
        public string Kind;
        public string ScopeEntryId;
        public int DaysBack;
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public List<MAPIExDefaultFolders> ExcludeDefaultFolders = new List<MAPIExDefaultFolders>();
        public List<SearchClause> All = new List<SearchClause>();
        public List<SearchClause> Any = new List<SearchClause>();

        internal bool Matches(MessageRecord message, DateTime utcNow)
        {
            DateTime? date = message.MessageDeliveryTime ?? message.ClientSubmitTime;
            if (DaysBack > 0 && date.HasValue && date.Value.ToUniversalTime() < utcNow.AddDays(-DaysBack))
            {
                return false;
            }
            return All.All(c => c.Matches(message)) && (Any.Count == 0 || Any.Exists(c => c.Matches(message)));
        }
    }
}
