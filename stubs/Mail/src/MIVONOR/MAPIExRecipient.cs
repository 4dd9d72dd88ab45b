// Stand-in for the MAPI wrapper library's message recipient.
namespace Interop.MIVONOR
{
    /// <summary>One recipient of a message, by its SMTP address.</summary>
    public class MAPIExRecipient
    {
        internal MAPIExRecipient(string sSmtpAddress)
        {
            SmtpAddress = sSmtpAddress;
        }

        public string SmtpAddress { get; }
    }
}
