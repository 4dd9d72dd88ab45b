using System;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// The agent's options, kept under HKCU\Software\weldaVo\WorkAgent: which notifications show
    /// the window by themselves (all, attention only or none; exactly one is set), the update
    /// channel the user chose, the last installer exit code and the user-restart mark. The update
    /// channels themselves live in memory (and in the update information file).
    /// </summary>
    public class WAgentOptions : IWAgentOptions
    {
        public const string Key = @"Software\weldaVo\WorkAgent";

        private EDisplayedOption _displayed = EDisplayedOption.ShowAllNotifications;

        private static readonly Lazy<WAgentOptions> _instance = new Lazy<WAgentOptions>(() =>
        {
            var options = new WAgentOptions();
            options.Load();
            return options;
        });

        public static WAgentOptions Instance => _instance.Value;

        /// <summary>Set by the tray's Restart just before the agent restarts; the new agent clears it.</summary>
        public static bool UserInitiatedRestart
        {
            get => RegistryHandler.GetDWORDValue(Key, nameof(UserInitiatedRestart), 0) != 0;
            set => RegistryHandler.SetDWORDValue(Key, nameof(UserInitiatedRestart), value ? 1 : 0);
        }

        /// <summary>At most this many results of one kind stay in the panel.</summary>
        public int NotificationCountThreshold { get; private set; } = 10;

        /// <summary>Results older than this many minutes leave the panel.</summary>
        public int NotificationAgeThreshold { get; private set; } = 1440;

        public bool ShowAllNotifications
        {
            get => _displayed == EDisplayedOption.ShowAllNotifications;
            set => Display(EDisplayedOption.ShowAllNotifications, value);
        }

        public bool ShowAttentionsOnly
        {
            get => _displayed == EDisplayedOption.ShowAttentionsOnly;
            set => Display(EDisplayedOption.ShowAttentionsOnly, value);
        }

        public bool ShowNoNotifications
        {
            get => _displayed == EDisplayedOption.ShowNoNotifications;
            set => Display(EDisplayedOption.ShowNoNotifications, value);
        }

        public WUpdateChannels UpdateChannels { get; set; }

        /// <summary>Hidden by the server option workagent/HideAgentAutoUpdateMenu (Y, true or 1).</summary>
        public bool HideAutoUpdateMenu
        {
            get
            {
                string value = WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "workagent", "HideAgentAutoUpdateMenu", string.Empty);
                return value == "1" || string.Equals(value, "Y", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        public string UserSelectedUpdateChannel { get; private set; }

        public int InstallErrorCode
        {
            get => RegistryHandler.GetDWORDValue(Key, nameof(InstallErrorCode), 0);
            set => RegistryHandler.SetDWORDValue(Key, nameof(InstallErrorCode), value);
        }

        public void Load()
        {
            int displayed = RegistryHandler.GetDWORDValue(Key, "DisplayedOption", (int)EDisplayedOption.ShowAllNotifications);
            _displayed = displayed >= 0 && displayed <= (int)EDisplayedOption.ShowNoNotifications ? (EDisplayedOption)displayed : EDisplayedOption.ShowAllNotifications;
            NotificationCountThreshold = RegistryHandler.GetDWORDValue(Key, nameof(NotificationCountThreshold), 10);
            NotificationAgeThreshold = RegistryHandler.GetDWORDValue(Key, nameof(NotificationAgeThreshold), 1440);
            UserSelectedUpdateChannel = RegistryHandler.GetStringValue(Key, "SelectedUpdateChannel");
        }

        public void Persist()
        {
            RegistryHandler.SetDWORDValue(Key, "DisplayedOption", (int)_displayed);
            if (!string.IsNullOrEmpty(UpdateChannels?.SelectedChannelID))
            {
                UserSelectedUpdateChannel = UpdateChannels.SelectedChannelID;
                RegistryHandler.SetStringValue(Key, "SelectedUpdateChannel", UserSelectedUpdateChannel);
            }
        }

        /// <summary>Setting one display option clears the others; clearing the current one falls back to all.</summary>
        private void Display(EDisplayedOption option, bool value)
        {
            if (value)
            {
                _displayed = option;
            }
            else if (_displayed == option)
            {
                _displayed = EDisplayedOption.ShowAllNotifications;
            }
        }
    }
}
