// Stand-in for the mail client's Exchange user interface.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>An Exchange mailbox user.</summary>
    public interface ExchangeUser
    {
        string PrimarySmtpAddress { get; }
    }
}
