using System;

using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinObjects
{
    /// <summary>
    /// IWApplication object represents external application that interacts with DM. User of this object has to ensure that application object is
    /// created every time (need more information about logon, etc)
    /// </summary>
    public class WAddinAcrobatApp : IWApplication
    {
        /// <summary>
        /// IWApplicationEventHandler that is generated on behalf of IWApplication
        /// </summary>
        public event EventHandler Open;

        /// <summary>
        /// IWApplication implementation
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileType"></param>
        /// <param name="Cancel"></param>
        /// <returns></returns>
        public int OpenDocument(string fileName, IWEnumAttemptFileOperation fileType, ref bool Cancel)
        {
            // Always reports 0 and never sets Cancel, whether or not the start succeeded.
            int ret = 0;
            // Hands the file to the shell's default handler for its type; a missing file or no
            // association throws to the caller before Open is raised.
            System.Diagnostics.Process.Start(fileName);
            // Open is raised only after the process start returned without throwing.
            if (Open != null)
                Open(this, new EventArgs());

            return ret;
        }

        /// <summary>
        /// IWApplication implementation
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool RemoveFromFileMRU(string fileName)
        {
            // Nothing is kept in an MRU here, so removal always reports success.
            return true;
        }
    }
}
