using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Send a read-only link to the cloud co-authoring copy of the active file.</summary>
    public class WAddinNgcReadonlySendLink : WAddinSendLink
    {
        public override bool Enabled => ActiveFile?.NgcFile != null;
    }
}
