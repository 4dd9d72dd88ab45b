// Stand-in data: one property test of a search folder's restriction in the file-backed mailbox.
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Interop.MIVONOR
{
    /// <summary>The tests a clause can make; text compares without case.</summary>
    internal enum SearchOp
    {
        Equal,
        NotEqual,
        Contains,
        StartsWith,
        NotStartsWith,
        Exists
    }

    /// <summary>
    /// One test of a property against a value. Prop is Subject, MessageClass, MessageId,
    /// SenderSMTPAddress, Recipients (all recipient addresses) or "Set:Name" for a named property
    /// (e.g. "AppFiling:ProcessInboxFiler"); a missing property reads as "".
    /// </summary>
    internal class SearchClause
    {
        public string Prop;
        [JsonConverter(typeof(StringEnumConverter))]
        public SearchOp Op;
        public string Value;

        internal SearchClause()
        {
        }

        internal SearchClause(string sProp, SearchOp nOp, string sValue)
        {
            Prop = sProp;
            Op = nOp;
            Value = sValue;
        }

        internal bool Matches(MessageRecord message)
        {
            string sText = Read(message) ?? "";
            string sValue = Value ?? "";
            switch (Op)
            {
                case SearchOp.Equal:
                    return string.Equals(sText, sValue, StringComparison.OrdinalIgnoreCase);
                case SearchOp.NotEqual:
                    return !string.Equals(sText, sValue, StringComparison.OrdinalIgnoreCase);
                case SearchOp.Contains:
                    return sText.IndexOf(sValue, StringComparison.OrdinalIgnoreCase) >= 0;
                case SearchOp.StartsWith:
                    return sText.StartsWith(sValue, StringComparison.OrdinalIgnoreCase);
                case SearchOp.NotStartsWith:
                    return !sText.StartsWith(sValue, StringComparison.OrdinalIgnoreCase);
                default:
                    return sText.Length > 0;
            }
        }

        private string Read(MessageRecord message)
        {
            switch (Prop)
            {
                case "Subject":
                    return message.Subject;
                case "MessageClass":
                    return message.MessageClass;
                case "MessageId":
                    return message.MessageId;
                case "SenderSMTPAddress":
                    return message.SenderSMTPAddress;
                case "Recipients":
                    return string.Join(";", message.Recipients.Select(r => r.SmtpAddress));
            }
            int nColon = Prop.IndexOf(':');
            return nColon < 0 ? null : Convert.ToString(message.GetNamed(Prop.Substring(0, nColon), Prop.Substring(nColon + 1)));
        }
    }
}
