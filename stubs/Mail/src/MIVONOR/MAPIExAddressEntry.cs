// Stand-in for the MAPI wrapper library's address book entry class.
using System.Collections.Generic;
using System.Linq;

namespace Interop.MIVONOR
{
    /// <summary>
    /// An address book entry of the file-backed mailbox: a store owner or a resolved address.
    /// The e-mail address is the owner's OwnerEmailAddress when the store gives one, else the SMTP
    /// address.
    /// </summary>
    public class MAPIExAddressEntry : IMAPIExAddressEntry
    {
        private readonly List<string> m_distLists;

        internal MAPIExAddressEntry(string sName, string sSmtpAddress, string sEmailAddress, List<string> distLists)
        {
            Name = sName;
            SmtpAddress = sSmtpAddress ?? "";
            EmailAddress = string.IsNullOrEmpty(sEmailAddress) ? SmtpAddress : sEmailAddress;
            m_distLists = distLists ?? new List<string>();
        }

        internal string Name { get; }

        public string SmtpAddress { get; }

        public string EmailAddress { get; }

        public object DistListsOfMember => m_distLists.Select(a => (object)new MAPIExDistListEntry(a)).ToArray();
    }
}
