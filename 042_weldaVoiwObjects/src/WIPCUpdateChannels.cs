namespace weldaVo.iwObjects
{
    /// <summary>The update channels of an update message and the one the user is on.</summary>
    public class WIPCUpdateChannels
    {
        public string SelectedChannel { get; set; }

        public WIPCUpdateChannel[] Channels { get; set; }

        /// <summary>Updates are downloaded as soon as they are found.</summary>
        public bool AutoDownload { get; set; }

        /// <summary>The user may not choose another channel.</summary>
        public bool DisableChannelSelection { get; set; }
    }
}
