using System;
using System.Linq;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// Co-authoring conflict on open ("weldaVo.DetectConflictWithDrive"): when the file being
    /// opened is an unchanged local copy of a version others have since followed with a newer
    /// one, the copy is closed and the latest version fetched and opened instead. A copy with
    /// changes of its own is left open.
    /// </summary>
    public class WAddinDetectConflictWithDrive : WAddinCommand, IWAddinDetectConflictWithDrive
    {
        public IWAddinFile FileOpened { get; set; }

        public bool CloseSource { get; private set; }

        public bool CloseAndReopen => false;

        public IWIntegratedDocument ExistingOpenedFile => null;

        public string TargetFile2Close => null;

        public string TargetFile2Open => null;

        public IWDocument TargetFile2DownloadAndOpen { get; private set; }

        public IWDetectDriveConflict DetectConflict()
        {
            CloseSource = false;
            TargetFile2DownloadAndOpen = null;
            IWDocument document = FileOpened?.WDocument;
            IWWeldaVoServer server = document == null ? null : ServerOf(document);
            if (server == null || !server.IsReachable || !Connect(server) || WDocumentManager.IsWorkSiteFileModified(document, Options, false))
            {
                return IWDetectDriveConflict.NoConflict;
            }
            IWDocument latest = server.RestAgency.DocumentAgent.GetDocumentVersions(document, 0)?.OrderByDescending(v => v.VersionNumber).FirstOrDefault();
            if (latest == null || latest.VersionNumber <= document.VersionNumber)
            {
                return IWDetectDriveConflict.NoConflict;
            }
            latest.ServerName = server.Display_name;
            CloseSource = true;
            TargetFile2DownloadAndOpen = latest;
            return IWDetectDriveConflict.Conflict;
        }

        protected override int ExecuteCommand() => DetectConflict() == IWDetectDriveConflict.Conflict ? 0 : 1;
    }
}
