using System;
using System.IO;
using System.Threading;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The cloud co-authoring toggle ("weldaVo.WorkSiteNgcToggle"): a document opened in the
    /// cloud is opened again from its desktop local copy (through the add-in's Open). This
    /// client's servers have no cloud co-authoring, so the toggle never opens a document in the
    /// cloud; its image tells which way it would go.
    /// </summary>
    public class WAddinNgcToggle : WAddinFileCommand, IWAddinNgcToggle
    {
        public Func<IWDocument, bool> Open { get; set; }

        public SynchronizationContext SyncContext { get; set; }

        public override string ImageName => ActiveFile?.NgcFile != null ? "ngc_on" : "ngc_off";

        public override bool Enabled =>
            ActiveDocument != null && !NgcUtility.IsM365ForDesktopDisabled() && NgcUtility.IsSupportedNgcFile(Path.GetExtension(ActiveFile.FullName ?? string.Empty));

        protected override int ExecuteCommand()
        {
            if (ActiveFile.NgcFile == null || Open == null)
            {
                return -1;
            }
            return Open(ActiveFile.NgcFile.GetWDocument()) ? 0 : 1;
        }
    }
}
