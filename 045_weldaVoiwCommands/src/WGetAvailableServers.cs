/*
 * Lists the server manager's servers as a JSON array in the extended data, each with its display
 * name, URL and connected flag, then reports success.
 */
using System.Linq;
using Com.weldaVo.iwCommandUtilities;
using Newtonsoft.Json;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    /// <summary>Lists the servers of the settings, as the extended data: [{"name", "url", "connected"}].</summary>
    public class WGetAvailableServers : WBaseCommand
    {
        protected override int ExecuteCommand()
        {
            // Select is lazy: JsonConvert enumerates it, and the anonymous property names become
            // the JSON keys.
            var servers = WServerMgr.Instance.AllServers.Cast<IWWeldaVoServer>()
                .Select(s => new { name = s.Display_name, url = s.Url, connected = s.Connected });
            ContextItems?.Add("weldaVo.ExtendedData", JsonConvert.SerializeObject(servers));
            CommandExecuteStatus = IWCommandExecuteStatus.Completed;
            return (int)EIWCmdErrorCodes.iwCmdErrOK;
        }
    }
}
