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
    /// Save and sync: the saved local copy of a document the user has checked out goes to the
    /// server as the content of that version, and stays checked out (the local copy is kept). A
    /// document the user has not checked out is saved as a new version instead.
    /// </summary>
    public class WAddinSavenSync : WAddinCommand, IWAddinSavenSync
    {
        public IWAddinFile ActiveFile { get; set; }

        public string FileName { get; set; }

        public IWAddinFile ReturnWDocument { get; set; }

        /// <summary>A sync needs the server (of the active file's document, else the preferred one) to answer.</summary>
        public bool IsSyncToServerAllowed => (ActiveFile?.WDocument == null ? Server : ServerOf(ActiveFile.WDocument))?.IsReachable == true;

        public override bool Enabled => ActiveFile?.WDocument != null;

        public IWEnumSaveDisposition GetSaveDisposition()
        {
            IWDocument document = ActiveFile?.WDocument;
            if (document == null)
            {
                return IWEnumSaveDisposition.iwCancel;
            }
            return IsCheckedOutByMe(document) ? IWEnumSaveDisposition.iwSaveWithoutCheckingIn : IWEnumSaveDisposition.iwSaveAsNewVersion;
        }

        private bool IsCheckedOutByMe(IWDocument document) =>
            document.IsCheckedOut && string.Equals(document.in_use_by, ServerOf(document)?.LoginUserID, StringComparison.OrdinalIgnoreCase);

        protected override int ExecuteCommand()
        {
            IWDocument document = ActiveFile.WDocument;
            IWWeldaVoServer server = ServerOf(document);
            if (!Connect(server))
            {
                throw new InvalidOperationException($"{server?.Display_name} is not connected");
            }
            string path = ActiveFile.FullName;
            IWDocument synced = server.RestAgency.DocumentAgent.CheckinDocument(document, path, null, true)
                ?? throw new IOException($"the server refused {Path.GetFileName(path)}");
            synced.ServerName = server.Display_name;
            synced.FilePath = path;
            synced.Hash = null;
            WDocProfileManager.WriteDocumentProfile(synced, path);
            ReturnWDocument = new WAddinFile { FullName = path, WDocument = synced };
            Log.Info($"synced {path} to {synced.ID}");
            return 0;
        }
    }
}
