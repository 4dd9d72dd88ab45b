using System.Linq;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Settable options that affect the IW Agent operation.
    /// </summary>
    public interface IWAgentOptions
    {
        /// <summary>
        /// Maximum number of messages to display in any one category.
        /// </summary>
        int NotificationCountThreshold { get; }
        /// <summary>
        /// Time limit before the IW Agent should keep messages around.
        /// </summary>
        int NotificationAgeThreshold { get; }

        /// <summary>
        /// Should all messages be displayed.
        /// </summary>
        bool ShowAllNotifications { get; set; }

        /// <summary>
        /// Should only failed message be displayed.
        /// </summary>
        bool ShowAttentionsOnly { get; set; }

        /// <summary>
        /// Display no messages.
        /// </summary>
        bool ShowNoNotifications { get; set; }

        /// <summary>
        /// Get the update channels that include the selected channel.
        /// </summary>
        WUpdateChannels UpdateChannels { get; set; }

        /// <summary>
        /// Load all options from the registry.
        /// </summary>
        void Load();

        /// <summary>
        /// Save all options to the registry.
        /// </summary>
        void Persist();

        /// <summary>
        /// Auto update controls should be hidden
        /// </summary>
        bool HideAutoUpdateMenu { get; }

        /// <summary>
        /// Channel the user selected when update or install last happened.
        /// </summary>
        string UserSelectedUpdateChannel { get; }

        /// <summary>
        /// Integer save of WdwInstallerExitCode; Error code save for dumping at iWaPage
        /// </summary>
        int InstallErrorCode { get; }
    }
}
