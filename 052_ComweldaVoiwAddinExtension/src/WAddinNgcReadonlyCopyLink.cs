using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Copy the read-only link of the cloud co-authoring copy of the active file.</summary>
    public class WAddinNgcReadonlyCopyLink : WAddinCopyLink
    {
        public override bool Enabled => ActiveFile?.NgcFile != null;

        protected override string Link(IWDocument document) => ActiveFile.FullName + "?mode=" + "view";
    }
}
