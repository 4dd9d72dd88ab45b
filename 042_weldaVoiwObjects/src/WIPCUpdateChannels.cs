namespace weldaVo.iwObjects
{
    /// <summary>The update channels of an update message and the one the user is on.</summary>
    public class WIPCUpdateChannels
    {
        public string SelectedChannel { get; set; }

        public WIPCUpdateChannel[] Channels { get; set; }
    }
}
