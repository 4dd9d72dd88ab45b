// Stand-in for the mail client's folder collection, over the sub-directories of one folder of the file-backed mailbox.
using System.Collections;
using System.Linq;
using Interop.MIVONOR;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The sub-folders of one folder, read when enumerated.</summary>
    internal class OutlookFolders : Folders
    {
        private readonly string m_sDir;

        internal OutlookFolders(string sDir)
        {
            m_sDir = sDir;
        }

        public IEnumerator GetEnumerator()
        {
            return MailboxStore.SubFolders(m_sDir).Select(f => (object)new OutlookFolder(f)).ToList().GetEnumerator();
        }
    }
}
