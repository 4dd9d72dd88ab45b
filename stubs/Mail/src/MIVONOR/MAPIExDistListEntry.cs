// Stand-in for the MAPI wrapper library's distribution list entry.
namespace Interop.MIVONOR
{
    /// <summary>A distribution list the current user belongs to, by its SMTP address.</summary>
    public class MAPIExDistListEntry
    {
        internal MAPIExDistListEntry(string sSmtpAddress)
        {
            SmtpAddress = sSmtpAddress;
        }

        public string SmtpAddress { get; }
    }
}
