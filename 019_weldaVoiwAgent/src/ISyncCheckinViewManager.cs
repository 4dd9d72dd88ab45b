namespace weldaVo.iwAgent
{
    /// <summary>
    /// Interface for managing a list of sync/checkin items.
    /// This mostly serves as a wrapper around the Agent's methods that 
    /// retrieve and manage sync and checkin information.
    /// </summary>
    public interface ISyncCheckinViewManager
    {
        /// <summary>
        /// Update the controls with new sync/checkin information.
        /// </summary>
        /// <param name="e">Sync/checkin event information.</param>
        /// <param name="emptyViews">One of the modified controls is now empty and could be removed.</param>
        /// <returns>Controls to update in some way.</returns>
        IViewUserControlSyncCheckin[] Update(WSyncCheckinEventArgs e, out IViewUserControlSyncCheckin[] emptyViews);

        /// <summary>
        /// Clear all messages and clear the screen.
        /// </summary>
        /// <returns> controls to be removed</returns>
        IViewUserControlSyncCheckin[] Clear();
    }
}
