using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Send an edit link to the cloud co-authoring copy of the active file (a file opened from the cloud).</summary>
    public class WAddinNgcSendLink : WAddinSendLink
    {
        public override bool Enabled => ActiveFile?.NgcFile != null;
    }
}
