// Stand-in for the mail client's Application object, over the file-backed mailbox (see Interop.MIVONOR.MailboxStore).
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The mail client. "new Application()" stands for the running client; its "MAPI" namespace
    /// shows the same mailbox (WELDAVO_MAILBOX) that Interop.MIVONOR sessions open.
    /// </summary>
    public class Application
    {
        public NameSpace GetNamespace(string Type)
        {
            return new OutlookNameSpace();
        }
    }
}
