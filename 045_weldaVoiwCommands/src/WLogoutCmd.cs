/*
 * Signs out of each server in the server manager that reports a connection, skipping the rest, and
 * then reports the command completed.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    /// <summary>Ends the sessions this process holds: every signed-in server is signed out.</summary>
    public class WLogoutCmd : WBaseCommand
    {
        protected override int ExecuteCommand()
        {
            foreach (IWWeldaVoServer server in WServerMgr.Instance.AllServers)
            {
                if (server.Connected)
                {
                    // An exception from Logout is not caught here and stops the loop before later
                    // servers.
                    server.Logout();
                }
            }
            CommandExecuteStatus = IWCommandExecuteStatus.Completed;
            return (int)EIWCmdErrorCodes.iwCmdErrOK;
        }
    }
}
