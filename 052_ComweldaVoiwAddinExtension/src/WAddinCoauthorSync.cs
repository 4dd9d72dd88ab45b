using System.IO;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Sync a co-authored document ("weldaVo.CoauthorSync"): the saved local copy replaces the server's content; the document stays checked out.</summary>
    public class WAddinCoauthorSync : WAddinCoauthorCommand
    {
        public override bool Enabled => base.Enabled && IsCheckedOutByMe;

        protected override int ExecuteCommand()
        {
            IWDocument synced = DocumentServer.RestAgency.DocumentAgent.CheckinDocument(ActiveDocument, ActiveFile.FullName, null, true)
                ?? throw new IOException($"the server refused {ActiveDocument.ID}");
            synced.Hash = null;
            Record(synced);
            return 0;
        }
    }
}
