using weldaVo.IWInterfaces;

namespace dalveMex
{
    /// <summary>
    /// Holds the values from the filed mail item
    /// </summary>
    public class ItemFiledInfo
    {
        #region public properties

        /// <summary>
        /// Gets or sets the MAPI EntryId
        /// </summary>
        public string EntryId { get; set; }

        /// <summary>
        /// Gets or sets the MAPI StoreId
        /// </summary>
        public string StoreId { get; set; }

        /// <summary>
        /// Filing outcome values copied from the filed document; virtual so they can be overridden.
        /// </summary>
        public virtual string DocumentId { get; set; }
        public virtual string FilingFolder { get; set; }
        public virtual string MessageClass { get; set; }
        public virtual int FilingStatusCode { get; set; }
        public virtual System.DateTime FilingDate { get; set; }

        /// <summary>
        /// Gets or sets the MAPI Delete value
        /// </summary>
        public bool Delete { get; set; }

        /// <summary>
        /// Gets or sets LastReturnCode
        /// </summary>
        public int LastReturnCode { get; set; }

        /// <summary>
        /// Carries the rate limit figure reported by the server alongside the last return code.
        /// </summary>
        public int XRateLimit { get; set; }
        /// <summary>
        /// The document created on the server for this mail item; null until an upload has been
        /// made.
        /// </summary>
        public IWDocument UploadedEmail { get; set; }

        #endregion
    }
}
