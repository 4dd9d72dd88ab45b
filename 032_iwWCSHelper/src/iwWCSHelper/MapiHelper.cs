using System;
using Microsoft.Office.Interop.Outlook;

using Interop;
using Interop.MIVONOR;

namespace iwWCSHelper
{
    /// <summary>
    /// Wraps a MAPIEx session on the default store; used as the fallback deleter when the Outlook
    /// object model cannot remove a folder.
    /// </summary>
    class MapiHelper
    {
        MAPIExSession m_session;
        MAPIExFolder m_root;
        MAPIExFolder m_msgfolderroot;

        public MapiHelper()
        {

            m_session = new Interop.MIVONOR.MAPIExSession();   // Creates a new object of the interop server type. 
            m_session.Logon(null, null, true);  //Logs on using MAPI without an explicit user or domain.

            // The store root is reached as the parent of the Inbox's parent, two levels above the
            // Inbox.
            m_msgfolderroot = m_session.DefaultStore.GetDefaultFolder(MAPIExDefaultFolders.Inbox).GetParentFolder();
            m_root = m_msgfolderroot.GetParentFolder();
            
        }

        public string getRootFolderEntryID()
        {
            // returns the Root folder for Email store. 
            return m_root.EntryId;
        }

        internal bool DeleteFolder(MAPIFolder folder)
        {
            var retVal = false;
            try
            {
                // The folder is reopened in this session by its EntryID, so an Outlook folder
                // object can be deleted here.
                m_session.DefaultStore.OpenFolder(folder.EntryID).DeleteFolder();
                retVal = true;
            }
            catch (System.Exception ex)
            {
                // Failures are swallowed and reported only as false, so the caller can count what
                // was actually removed.
                Console.WriteLine("MAPI Delete failed - " + ex.Message);
            }
            return retVal;
        }
    }
}
