using System.Collections.Generic;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A message of the agent for the update service (check_update, install_update,
    /// cancel_downloading, settings_changed, ack, …) with its values (update_channel, …).
    /// </summary>
    public class WIPCUpdaterRequest : WIPCMessageBase
    {
        public string Message { get; set; }

        public Dictionary<string, string> Parameters { get; set; }
    }
}
