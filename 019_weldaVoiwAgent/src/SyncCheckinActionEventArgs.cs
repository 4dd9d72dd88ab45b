using System;

namespace weldaVo.iwAgent
{
    /// <summary>The item of a sync/check-in notification the user acted on.</summary>
    public class SyncCheckinActionEventArgs : EventArgs
    {
        public DetailItemData Item { get; set; }
    }
}
