// Stand-in for the mail client's folder interface.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>A folder as the mail client sees it: name, entry ID, sub-folders, delete.</summary>
    public interface MAPIFolder
    {
        string Name { get; set; }

        string EntryID { get; }

        /// <summary>Only the direct sub-folders.</summary>
        Folders Folders { get; }

        void Delete();
    }
}
