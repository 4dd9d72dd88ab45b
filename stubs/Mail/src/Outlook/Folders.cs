// Stand-in for the mail client's folder collection interface.
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The sub-folders of a folder, enumerated as Folder objects.</summary>
    public interface Folders : IEnumerable
    {
    }
}
