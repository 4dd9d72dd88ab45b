// Stand-in for the mail client's namespace interface.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The mail client's view of the mailbox: folders by entry ID.</summary>
    public interface _NameSpace
    {
        /// <summary>EntryIDStore may be left out, so every store is looked in.</summary>
        MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null);
    }
}
