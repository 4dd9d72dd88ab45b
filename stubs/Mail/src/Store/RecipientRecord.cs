// Stand-in data: one recipient of a message in the file-backed mailbox.
namespace Interop.MIVONOR
{
    /// <summary>A recipient: display name, SMTP address and type ("To", "Cc" or "Bcc").</summary>
    internal class RecipientRecord
    {
        public string Name;
        public string SmtpAddress;
        public string Type = "To";
    }
}
