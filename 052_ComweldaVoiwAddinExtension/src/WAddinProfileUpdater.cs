using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// A profile edited in the profile pane ("WriteEditedProfile"): the local copy's record takes
    /// the new profile (with its check-out and workspace), keeping the copy's local details.
    /// </summary>
    public class WAddinProfileUpdater : WAddinCommand, IWAddinProfileUpdater
    {
        public IWDocument UpdateProfile(string fileFullName, string profile, string checkoutInfo, string workspaceInfo)
        {
            IWDocument updated = WDocProfileManager.CreateEnhancedDocumentObjectFromJSON(profile, null, checkoutInfo, workspaceInfo);
            IWDocument local = WDocProfileManager.GetWDocumentFromPath(fileFullName);
            if (updated == null || local == null)
            {
                return updated;
            }
            updated.ServerName = local.ServerName;
            updated.Hash = local.Hash;
            updated.FilePath = fileFullName;
            WDocProfileManager.WriteDocumentProfile(updated, fileFullName);
            return updated;
        }

        protected override int ExecuteCommand() => 0;
    }
}
