using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The connection button ("weldaVo.GetWServers", and the connection check "OnWSConnection"):
    /// asks whether the preferred server answers, and signs in to it when it does and has no
    /// session (unless the user works offline).
    /// </summary>
    public class WAddinGetServers : WAddinCommand
    {
        public override bool Enabled => WServerMgr.Instance.PreferredServer != null;

        protected override int ExecuteCommand()
        {
            IWWeldaVoServer server = WServerMgr.Instance.PreferredServer;
            server.RecheckConnection();
            if (!server.IsReachable || WAddinWorkOffline.IsWorkingOffline)
            {
                return 1;
            }
            return Connect(server) ? 0 : 1;
        }
    }
}
