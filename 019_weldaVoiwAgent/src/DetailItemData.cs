namespace weldaVo.iwAgent
{
    /// <summary>One document listed in a sync/check-in notification and the link of its action.</summary>
    public class DetailItemData
    {
        public string Text { get; set; }

        public string Tooltip { get; set; }

        /// <summary>The local copy the item is about, if any.</summary>
        public string FilePath { get; set; }

        /// <summary>The iwl link that opens the document.</summary>
        public string OpenIWL { get; set; }

        /// <summary>The iwl link of the item's action (upload, unlock); the item's key in the view.</summary>
        public string ActionIWL { get; set; }
    }
}
