namespace dalveMex
{
    /// <summary>
    /// Holds information required to file an mail item to WCS server
    /// </summary>
    public class ItemFilingInfo
    {
        /// <summary>
        /// Gets or sets the StoreId.
        /// </summary>
        public string StoreId { get; set; }

        /// <summary>
        /// Gets or sets the EntryId.
        /// </summary>
        public string EntryId { get; set; }

        /// <summary>
        /// Gets or sets the FolderId.
        /// </summary>
        public string FolderId { get; set; }

        /// <summary>
        /// Gets or sets the SearchKey value.
        /// </summary>
        public string SearchKey { get; set; }

        /// <summary>
        /// Gets or sets the Description value.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the OriginalMessageClass value.
        /// </summary>
        public string OriginalMessageClass { get; set; }

        /// <summary>
        /// Gets or sets the OriginalFilingStaus value.
        /// </summary>
        public string OriginalFilingStatus { get; set; }
    }
}
