// Stand-in data: one message file of the file-backed mailbox, also the content of a saved .msg.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Interop.MIVONOR
{
    /// <summary>
    /// One message. The fields are the JSON keys of a message file or seed; all may be left out
    /// (class IPM.Note, no recipients, sent). NamedProps holds named properties by property set
    /// ("MAPI", "AppFiling", "PublicStrings") and name, compared without case; the filing
    /// properties (FilingStatus, FilingLocations, …) are AppFiling ones. Props holds other MAPI
    /// properties by tag, e.g. "0x5D02001F". Categories are the PublicStrings "Keywords" property.
    /// </summary>
    internal class MessageRecord
    {
        public string EntryId;
        public string SearchKey;
        public string MessageClass = "IPM.Note";
        public string Subject;
        public string MessageId;
        public string ConversationIndex;
        public string SenderName;
        public string SenderEmailAddress;
        public string SenderSMTPAddress;
        public List<RecipientRecord> Recipients = new List<RecipientRecord>();
        public DateTime? ClientSubmitTime;
        public DateTime? MessageDeliveryTime;
        public bool Unsent;
        public int Sensitivity;
        public int IconIndex = -1;
        public bool Associated;
        public string ContentType;
        public string TransportHeaders;
        public string Body;
        public List<AttachmentRecord> Attachments = new List<AttachmentRecord>();
        public List<string> Categories = new List<string>();
        public Dictionary<string, Dictionary<string, object>> NamedProps = new Dictionary<string, Dictionary<string, object>>();
        public Dictionary<string, object> Props = new Dictionary<string, object>();

        [JsonIgnore]
        internal string FilePath;

        internal const string AppFiling = "AppFiling";
        internal const string PublicStrings = "PublicStrings";

        internal static string SetName(PropertySetId nSet)
        {
            switch (nSet)
            {
                case PropertySetId.MAPI:
                    return "MAPI";
                case PropertySetId.AppFiling:
                    return AppFiling;
                case PropertySetId.PropertySetId_PublicStrings:
                    return PublicStrings;
                default:
                    return nSet.ToString();
            }
        }

        internal object GetNamed(string sSet, string sName)
        {
            if (IsKeywords(sSet, sName))
            {
                return Categories.Count == 0 ? null : string.Join(";", Categories);
            }
            var bag = Find(NamedProps, sSet);
            string sKey = bag?.Keys.FirstOrDefault(k => string.Equals(k, sName, StringComparison.OrdinalIgnoreCase));
            return sKey == null ? null : bag[sKey];
        }

        internal void SetNamed(string sSet, string sName, object value)
        {
            if (IsKeywords(sSet, sName))
            {
                Categories = (Convert.ToString(value) ?? "").Split(';', ',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                return;
            }
            var bag = Find(NamedProps, sSet);
            if (bag == null)
            {
                bag = new Dictionary<string, object>();
                NamedProps[sSet] = bag;
            }
            string sKey = bag.Keys.FirstOrDefault(k => string.Equals(k, sName, StringComparison.OrdinalIgnoreCase)) ?? sName;
            bag[sKey] = value;
        }

        internal string GetString(string sSet, string sName)
        {
            return Convert.ToString(GetNamed(sSet, sName)) ?? "";
        }

        internal int GetInt(string sSet, string sName, int nDefault)
        {
            object value = GetNamed(sSet, sName);
            return value == null ? nDefault : Convert.ToInt32(value);
        }

        /// <summary>The address list of all recipients of one type, or of all types when sType is null.</summary>
        internal IEnumerable<RecipientRecord> RecipientsOf(string sType)
        {
            return Recipients.Where(r => sType == null || string.Equals(r.Type, sType, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsKeywords(string sSet, string sName)
        {
            return sSet == PublicStrings && string.Equals(sName, "Keywords", StringComparison.OrdinalIgnoreCase);
        }

        private static Dictionary<string, object> Find(Dictionary<string, Dictionary<string, object>> sets, string sSet)
        {
            string sKey = sets.Keys.FirstOrDefault(k => string.Equals(k, sSet, StringComparison.OrdinalIgnoreCase));
            return sKey == null ? null : sets[sKey];
        }
    }
}
