/*
 * Parses the link's param into a message name plus optional key:value pairs and sends them as one
 * request over the update service's named pipe. A missing message or a refused send calls
 * OnExecuteFailed and returns the failed code rather than throwing.
 */
using System;
using System.Collections.Generic;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Hands a message of the agent to the update service: the link's "param",
    /// "message:&lt;name&gt;[,key:value…]" (e.g. message:check_update,update_channel:Beta), is sent
    /// to the update service's pipe. Returns -1 when the service does not take it.
    /// </summary>
    public class WUpdaterRxCmd : WBaseCommand
    {
        private const string UPDATE_SERVICE_PIPE = "weldaVo Work autoupdate service pipe";

        protected override int ExecuteCommand()
        {
            string param = (ContextItems?.ObjectByName("weldaVo.Command.CustomProperties") as IWContextItems)?.ObjectByName("param") as string;
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Example: "message:check_update,update_channel:Beta" gives message=check_update and
            // update_channel=Beta; a pair without a colon or with an empty key is skipped, a
            // repeated key keeps its last value, and keys match case-insensitively.
            foreach (string pair in (param ?? string.Empty).Split(','))
            {
                int colon = pair.IndexOf(':');
                if (colon > 0)
                {
                    // Only the first colon splits a pair, so a value may itself contain colons.
                    values[pair.Substring(0, colon).Trim()] = pair.Substring(colon + 1).Trim();
                }
            }
            if (!values.TryGetValue("message", out string message) || string.IsNullOrEmpty(message))
            {
                OnExecuteFailed(new ArgumentException($"no message in '{param}'"));
                return (int)EIWCmdErrorCodes.iwCmdErrFailed;
            }
            // Removing the message leaves Parameters with just the extra pairs.
            values.Remove("message");
            if (!WIPCClient<WIPCUpdaterRequest>.Send(UPDATE_SERVICE_PIPE, new WIPCUpdaterRequest { Message = message, Parameters = values }))
            {
                OnExecuteFailed(new InvalidOperationException($"the update service did not take '{message}'"));
                return (int)EIWCmdErrorCodes.iwCmdErrFailed;
            }
            Log.Info($"sent '{message}' to the update service");
            CommandExecuteStatus = IWCommandExecuteStatus.Completed;
            return (int)EIWCmdErrorCodes.iwCmdErrOK;
        }
    }
}
