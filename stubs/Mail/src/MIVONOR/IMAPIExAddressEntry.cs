// Stand-in for the MAPI wrapper library's address book entry interface.
namespace Interop.MIVONOR
{
    /// <summary>An address book entry: its addresses and the distribution lists it belongs to.</summary>
    public interface IMAPIExAddressEntry
    {
        string SmtpAddress { get; }

        string EmailAddress { get; }

        /// <summary>An object[] of MAPIExDistListEntry.</summary>
        object DistListsOfMember { get; }
    }
}
