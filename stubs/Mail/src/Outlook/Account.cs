// Stand-in for the mail client's account interface.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>A mail account of the client.</summary>
    public interface Account
    {
        string SmtpAddress { get; }
    }
}
