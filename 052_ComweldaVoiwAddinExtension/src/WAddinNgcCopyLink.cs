using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Copy the edit link of the cloud co-authoring copy of the active file.</summary>
    public class WAddinNgcCopyLink : WAddinCopyLink
    {
        public override bool Enabled => ActiveFile?.NgcFile != null;

        protected override string Link(IWDocument document) => ActiveFile.FullName + "?mode=" + "edit";
    }
}
