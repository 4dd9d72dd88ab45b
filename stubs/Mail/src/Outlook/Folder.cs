// Stand-in for the mail client's Folder object type.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The object type of every folder the mail client hands out.</summary>
    public interface Folder : MAPIFolder
    {
    }
}
