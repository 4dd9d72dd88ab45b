// Stand-in for the mail client's address entry interface.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>An address book entry; Type is the address type, e.g. "EX" or "SMTP".</summary>
    public interface AddressEntry
    {
        string Type { get; }

        OlAddressEntryUserType AddressEntryUserType { get; }

        PropertyAccessor PropertyAccessor { get; }

        ExchangeUser GetExchangeUser();
    }
}
