using System;
using System.IO;
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// A closed document goes back to the server ("OnCloseDocument"): changes of the local copy
    /// are checked in as the document's next version (Completed), which moves the copy to that
    /// version's name; a copy without changes, or whose changes a save under way uploads, only
    /// has its check-out released (NotChanged).
    /// </summary>
    public class WAddinCloseFileMgr : WAddinCommand, IWAddinCloseFile
    {
        public IWAddinFile ActiveFile { get; set; }

        public string FileName { get; set; }

        public IWEnumSaveDisposition FileSaveDisposition { get; set; }

        public IWAddinFile ReturnWDocument { get; set; }

        protected override int ExecuteCommand()
        {
            string path = FileName ?? ActiveFile?.FullName;
            IWDocument document = WDocProfileManager.GetWDocumentFromPath(path) ?? ActiveFile?.WDocument;
            if (document == null)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.NotChanged;
                return 0;
            }
            IWWeldaVoServer server = ServerOf(document);
            if (!Connect(server))
            {
                CommandExecuteStatus = IWCommandExecuteStatus.Cancelled;
                return 1;
            }

            bool mine = document.IsCheckedOut && string.Equals(document.in_use_by, server.LoginUserID, StringComparison.OrdinalIgnoreCase);
            // A save of this document under way (its next version in the context items, saved to
            // another path) uploads the copy's changes itself: the copy is only released.
            bool saving = ContextItems?.ObjectByName(WAddinSaveFileMgr.VirtualDocumentItem) is IWDocument next && next.DocNum == document.DocNum
                && string.Equals(next.Database, document.Database, StringComparison.OrdinalIgnoreCase) && !string.Equals(next.FilePath, path, StringComparison.OrdinalIgnoreCase);
            if (saving || !WDocumentManager.IsWorkSiteFileModified(document, Options, false))
            {
                if (mine)
                {
                    server.RestAgency.DocumentAgent.UnlockDocument(document);
                    document.IsCheckedOut = false;
                    WDocProfileManager.WriteDocumentProfile(document, path);
                }
                CommandExecuteStatus = IWCommandExecuteStatus.NotChanged;
                return 0;
            }

            IWDocument version = CheckInNewVersion(server, document, path) ?? throw new IOException($"the server refused {Path.GetFileName(path)}");
            ReturnWDocument = new WAddinFile { FullName = version.FilePath, WDocument = version };
            CommandExecuteStatus = IWCommandExecuteStatus.Completed;
            return 0;
        }
    }
}
