using System.Collections.Generic;
using Interop.MIVONOR;

namespace iwWCS
{
	/// <summary>
	/// Recipient class
	/// </summary>
    public class Recipients : IRecipients
    {
        private readonly List<MAPIExRecipient> m_oRecipients;

        public Recipients(List<MAPIExRecipient> listRecipients)
        {
            m_oRecipients = listRecipients;
        }

        /// <summary>
        /// Determines if the recipient list has any addresses that are subdomains of specified addresses
        /// </summary>
        /// <returns></returns>
        public HashSet<string> FindFolderAddresses(List<string> listSubDomains)
        {
			// An empty set, not null, is returned when nothing matches or either list is null.
			var foundRecipients = new HashSet<string>();

			// check recipients exists
            if (listSubDomains != null && m_oRecipients != null )
            {
                foreach (var o in m_oRecipients)
                {    
                    // 1st choice of address check
                    if (o.SmtpAddress != null && o.SmtpAddress.Length > 0)
                    {
                        foreach (var s in listSubDomains)
                        {
                            // This is a case-insensitive substring test, not a domain-suffix test,
                            // so "a.com" also matches "data.com.au".
                            if (o.SmtpAddress.ToLowerInvariant().Contains(s.ToLowerInvariant()))
                            {
                                // here we look for a subaddress
                                foundRecipients.Add(o.SmtpAddress);
                                // Each recipient is added at most once, and the set also drops
                                // duplicate addresses across recipients.
                                break; // found, break out now of s loop
                            }
                        }
                    }
                }
            }

			// none found
            return foundRecipients;
        }
                
        /// <summary>
        /// true if there are no recipients listed
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // An empty but non-null list still counts as not empty here; Count returns 0 in that
            // case.
            return m_oRecipients == null;
        }

        public int Count
        {
            get
            {
                return m_oRecipients?.Count ?? 0;
            }
        }
    }
}
