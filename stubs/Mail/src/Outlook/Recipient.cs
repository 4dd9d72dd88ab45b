// Stand-in for the mail client's recipient interface.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>One recipient; Type is an OlMailRecipientType value.</summary>
    public interface Recipient
    {
        string Address { get; }

        AddressEntry AddressEntry { get; }

        bool Resolved { get; }

        int Type { get; }
    }
}
