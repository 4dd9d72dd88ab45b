using Com.weldaVo.IWAddinInterfaces;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// Connect to a server ("weldaVo.ConnectServerList&lt;n&gt;", "weldaVo.ConnectWRServer", and the
    /// silent start-up connect "SnapConnectOnDemand"): signs in to the server asked for (else the
    /// preferred one) and makes it the preferred server. The silent connect is skipped while the
    /// user works offline. Also signs out of all servers when the add-in shuts down.
    /// </summary>
    public class WAddinConnect : WAddinCommand, IWRequestServer, IWAddinLogout
    {
        public IWWeldaVoServer weldaVoServer { get; set; }

        protected override int ExecuteCommand()
        {
            IWWeldaVoServer server = weldaVoServer ?? ContextItems?.ObjectByName("weldaVo.Selected.PreferredServer") as IWWeldaVoServer ?? WServerMgr.Instance.PreferredServer;
            if (server == null || !IsUIVisible && WAddinWorkOffline.IsWorkingOffline)
            {
                return 1;
            }

            if (!server.Connected)
            {
                server.AutoLogin(out int returnCode, out string errorMessage, !IsUIVisible);
                if (!server.Connected)
                {
                    Log.Warn($"connect to {server.Display_name} failed ({returnCode}): {errorMessage}");
                    if (IsUIVisible)
                    {
                        iwErrorBox.Show(string.Format(LocalizableResources.ERROR_WORKSITEACTION, server.Display_name), new System.InvalidOperationException(errorMessage));
                    }
                    CommandExecuteStatus = IWCommandExecuteStatus.Failed;
                    return -1;
                }
            }
            WAddinWorkOffline.IsWorkingOffline = false;
            WServerMgr.Instance.SetPreferredServer(server);
            return 0;
        }

        public void LogoutServers(IWWeldaVoServers servers)
        {
            foreach (IWWeldaVoServer server in servers)
            {
                if (server.Connected)
                {
                    server.Logout();
                }
            }
        }
    }
}
