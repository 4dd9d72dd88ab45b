using System;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Signs in to every server of the settings that has no session (with the sign-in UI when
    /// the command's UI is visible, else silently). Returns 0 when at least one server is signed in.
    /// </summary>
    public class WConnectCmd : WBaseCommand
    {
        protected override int ExecuteCommand()
        {
            bool connected = false;
            foreach (IWWeldaVoServer server in WServerMgr.Instance.AllServers)
            {
                if (!server.Connected)
                {
                    server.AutoLogin(out int returnCode, out string errorMessage, !IsUIVisible);
                    Log.Info($"sign-in to {server.Display_name}: {(returnCode == 0 ? "signed in" : errorMessage)}");
                }
                connected |= server.Connected;
            }
            if (!connected)
            {
                OnExecuteFailed(new UnauthorizedAccessException("no server signed in"));
                return (int)EIWCmdErrorCodes.iwCmdErrFailed;
            }
            CommandExecuteStatus = IWCommandExecuteStatus.Completed;
            return (int)EIWCmdErrorCodes.iwCmdErrOK;
        }
    }
}
