// Stand-in for the MAPI wrapper library's session class, over the file-backed mailbox (see MailboxStore).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Interop.MIVONOR
{
    /// <summary>
    /// A MAPI session. Made with "new MAPIExSession()" and opened with Logon: the stores are the
    /// store folders of the mailbox named by WELDAVO_MAILBOX (see MailboxStore). The default store
    /// is the one whose directory or display name is the profile name, else the one marked
    /// IsDefault, else the first; its owner is the current user. The password and cached mode do
    /// not matter to the file-backed store.
    /// </summary>
    public class MAPIExSession : IMAPIExSession
    {
        private List<StoreRecord> m_stores;
        private StoreRecord m_default;

        public MAPIExSession()
        {
        }

        public void Logon(string szProfile, string szPassword, bool bCachedMode)
        {
            m_stores = MailboxStore.LoadStores();
            m_default = m_stores.FirstOrDefault(s => !string.IsNullOrEmpty(szProfile) && (string.Equals(System.IO.Path.GetFileName(s.Dir), szProfile, StringComparison.OrdinalIgnoreCase) || string.Equals(s.DisplayName, szProfile, StringComparison.OrdinalIgnoreCase)))
                ?? m_stores.FirstOrDefault(s => s.IsDefault)
                ?? m_stores[0];
        }

        public void Logoff()
        {
            m_stores = null;
            m_default = null;
        }

        public MAPIExStore DefaultStore => new MAPIExStore(Default, this);

        public object Stores => LoggedOnStores.Select(s => (object)new MAPIExStore(s, this)).ToArray();

        public MAPIExStore OpenStore(string sStoreEntryId)
        {
            StoreRecord store = LoggedOnStores.FirstOrDefault(s => string.Equals(s.EntryId, sStoreEntryId, StringComparison.OrdinalIgnoreCase));
            return store == null ? null : new MAPIExStore(store, this);
        }

        public MAPIExAddressEntry CurrentUser => new MAPIExAddressEntry(Default.OwnerName, Default.OwnerSmtpAddress, Default.OwnerEmailAddress, Default.DistListsOfMember);

        public string GetStoreOwnerSmtpFromEntryId(string sStoreEntryId)
        {
            return OpenStore(sStoreEntryId)?.OwnerSmtpAddress ?? "";
        }

        /// <summary>
        /// Resolves a name against the owners of the stores (by name or address); any other text
        /// holding an "@" resolves to itself as an SMTP address; else null.
        /// </summary>
        public MAPIExAddressEntry AddressBookResolveName(string sName)
        {
            if (string.IsNullOrWhiteSpace(sName))
            {
                return null;
            }
            StoreRecord owner = LoggedOnStores.FirstOrDefault(s => string.Equals(s.OwnerName, sName, StringComparison.OrdinalIgnoreCase) || string.Equals(s.OwnerSmtpAddress, sName, StringComparison.OrdinalIgnoreCase));
            if (owner != null)
            {
                return new MAPIExAddressEntry(owner.OwnerName, owner.OwnerSmtpAddress, owner.OwnerEmailAddress, owner.DistListsOfMember);
            }
            return sName.Contains("@") ? new MAPIExAddressEntry(null, sName.Trim(), null, null) : null;
        }

        internal StoreRecord Default => LoggedOnStores.Contains(m_default) ? m_default : null;

        private List<StoreRecord> LoggedOnStores => m_stores ?? throw new InvalidOperationException("The MAPI session is not logged on.");
    }
}
