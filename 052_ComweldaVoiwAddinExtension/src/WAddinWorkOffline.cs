using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// Work offline ("weldaVo.WorkOffline"): signs out of every server and keeps the add-in from
    /// connecting again by itself; run again, it connects the preferred server.
    /// </summary>
    public class WAddinWorkOffline : WAddinCommand
    {
        /// <summary>Whether the user chose to work offline.</summary>
        public static bool IsWorkingOffline { get; internal set; }

        public override bool Enabled => WServerMgr.Instance.PreferredServer != null;

        protected override int ExecuteCommand()
        {
            if (IsWorkingOffline)
            {
                IsWorkingOffline = false;
                return Connect(WServerMgr.Instance.PreferredServer) ? 0 : 1;
            }
            foreach (IWWeldaVoServer server in WServerMgr.Instance.AllServers)
            {
                if (server.Connected)
                {
                    server.Logout();
                }
            }
            IsWorkingOffline = true;
            return 0;
        }
    }
}
