// Stand-in for the MAPI wrapper library's session interface.
namespace Interop.MIVONOR
{
    /// <summary>A MAPI session: logon, the stores of the profile and the current user.</summary>
    public interface IMAPIExSession
    {
        void Logon(string szProfile, string szPassword, bool bCachedMode);

        void Logoff();

        MAPIExStore DefaultStore { get; }

        /// <summary>An object[] of MAPIExStore.</summary>
        object Stores { get; }

        MAPIExStore OpenStore(string sStoreEntryId);

        MAPIExAddressEntry CurrentUser { get; }

        string GetStoreOwnerSmtpFromEntryId(string sStoreEntryId);

        MAPIExAddressEntry AddressBookResolveName(string sName);
    }
}
