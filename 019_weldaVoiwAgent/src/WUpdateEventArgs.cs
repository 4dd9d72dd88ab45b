/*
 * Event argument types for update notifications; each one derives from WUpdateEventArgs, which
 * adds the IPC activity type. Available, installed and unattended-install events carry a parsed
 * WUpdateChannels snapshot. Downloaded and checked events carry a success flag with error text.
 * Both install events carry a restart-machine flag, and the unattended one also records whether
 * the user requested it.
 */
using weldaVo.iwObjects;

namespace weldaVo.iwAgent
{
    public class WUpdateEventArgs : WServiceEventArgs
    {
        public WIPCActivityType ActivityType { get; set; }
    }

    public class WUpdateAvailableEventArgs : WUpdateEventArgs
    {
        public WUpdateChannels UpdateChannels { get; set; }
    }

    public class WUpdateDownloadedEventArgs : WUpdateEventArgs
    {
        public bool Result { get; set; }
        public string Error { get; set; }
    }

    public class WUpdateInstalledEventArgs : WUpdateEventArgs
    {
        //optional(true/false)to restart machine
        public bool RestartMachine { get; set; }
        public WUpdateChannels UpdateChannels { get; set; }
    }

    public class WUpdateCheckedEventArgs : WUpdateEventArgs
    {
        public bool Result { get; set; }
        public string Error { get; set; }
    }

    // unattended uppdate during shut down
    public class WUnattendedUpdateInstalledEventArgs : WUpdateEventArgs
    {
        //optional(true/false)to restart machine
        public bool RestartMachine { get; set; }
        public bool UserRequested { get; set; }
        public WUpdateChannels UpdateChannels { get; set; }
    }

}
