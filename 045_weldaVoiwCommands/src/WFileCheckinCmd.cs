using System;
using System.IO;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Checks documents in: the local copy, when it was changed, replaces the document's file
    /// on the server and the lock is released with it; an unchanged copy only releases the lock.
    /// The local copy's profile then records the document as checked in.
    /// </summary>
    public class WFileCheckinCmd : WDocumentCommand
    {
        protected override void Run(IWDocument document)
        {
            if (!IsCheckedOutByMe(document))
            {
                throw new InvalidOperationException($"{document.ID} is not checked out by {Server(document).LoginUserID}");
            }
            string path = WDocumentManager.GetDocumentFullPath(document, Options);
            IWDocument copy = WDocProfileManager.GetWDocumentFromPath(path);
            string json = null;
            IWDocument updated = document;
            if (copy != null && WDocumentManager.IsWorkSiteFileModified(copy, Options))
            {
                if (Client(document).UpdateDocumentWithProfile(document, path, null, IWEnumFileLockOption.iwFileUnlock, out updated, ref json) != 0 || updated == null)
                {
                    throw new IOException($"upload of {path} to {document.ID} failed: {json}");
                }
                Log.Info($"uploaded {path} to {document.ID}");
            }
            else if (Client(document).DeleteDocumentLock(document, ref updated, ref json) != 0)
            {
                throw new InvalidOperationException($"check-in of {document.ID} failed: {json}");
            }
            if (File.Exists(path))
            {
                updated.ServerName = document.ServerName;
                updated.Hash = null;
                WDocProfileManager.WriteDocumentProfile(updated, path);
            }
            ContextItems.Add("weldaVo.UpdatedDocument", updated);
        }
    }
}
