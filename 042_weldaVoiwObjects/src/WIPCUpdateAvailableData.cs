namespace weldaVo.iwObjects
{
    /// <summary>The update information the agent reads from the update service (update channels and products).</summary>
    public class WIPCUpdateAvailableData
    {
        public WIPCUpdateChannels UpdateChannels { get; set; }

        /// <summary>The address of the page telling what the offered build brings.</summary>
        public string WhatIsNew { get; set; }
    }
}
