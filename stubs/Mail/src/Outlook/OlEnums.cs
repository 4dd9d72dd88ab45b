// Stand-in for the mail client's recipient and address entry enumerations.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Kinds of recipient.</summary>
    public enum OlMailRecipientType
    {
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    /// <summary>Kinds of address entry user.</summary>
    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0,
        olExchangeRemoteUserAddressEntry = 1
    }
}
