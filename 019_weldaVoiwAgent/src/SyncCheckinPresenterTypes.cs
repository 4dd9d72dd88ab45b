namespace weldaVo.iwAgent
{
    /// <summary>
    /// The various varieties of sync and checkin messages
    /// </summary>
    public enum SyncCheckinPresenterTypes
    {
        /// <summary>
        /// Unsaved files that can be uploaded, but no locks are in place.
        /// </summary>
        Upload,

        /// <summary>
        /// Files that are locked, but can be unlocked, can not be uploaded.
        /// </summary>
        UnlockOverdue,

        /// <summary>
        /// Unable to determine locked state, but files can be uploaded (may already be uploaded).
        /// </summary>
        OpenOverdue,

        /// <summary>
        /// Unlocked unsaved files that can be uploaded or discarded with reminder message
        /// </summary>
        DocCloseReminder
    }
}
