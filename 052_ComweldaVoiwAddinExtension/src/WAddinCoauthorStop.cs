/*
 * Ends the user's co-authoring session. An unchanged copy is handed to WAddinCoauthorUnlock with
 * the same file, context items and options. A changed copy is uploaded as a new version, and that
 * version's state is recorded on the local copy.
 */
using System.IO;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Finish co-authoring ("weldaVo.CoauthorStop"): changes go to the server as a new version, and the check-out ends.</summary>
    public class WAddinCoauthorStop : WAddinCoauthorCommand
    {
        public override bool Enabled => base.Enabled && IsCheckedOutByMe;

        protected override int ExecuteCommand()
        {
            if (!WDocumentManager.IsWorkSiteFileModified(ActiveDocument, Options, false))
            {
                // The unlock command's own result is returned as this command's result.
                return new WAddinCoauthorUnlock { ActiveFile = ActiveFile, ContextItems = ContextItems, Options = Options }.Execute();
            }
            IWDocument version = DocumentServer.RestAgency.DocumentAgent.CreateNewVersion(ActiveDocument, ActiveFile.FullName, null, false)
                ?? throw new IOException($"the server refused {ActiveDocument.ID}");
            version.Hash = null;
            Record(version);
            return 0;
        }
    }
}
