namespace weldaVo.iwAgent
{
    /// <summary>
    /// Handler for new IW message.
    /// </summary>
    /// <param name="sender">Where the event was raised.</param>
    /// <param name="e">Information about the message.</param>
    public delegate void DisplayNotificationEventHandler(object sender, WServiceEventArgs e);

    /// <summary>
    /// Handler for changes in display options.
    /// </summary>
    /// <param name="sender">Where the event was raised.</param>
    /// <param name="e">Option that changed and what it should change to.</param>
    public delegate void DisplayedOptionChangedEventHandler(object sender, DisplayedOptionChangedEventArgs e);
    
    /// <summary>
    /// Handler for control removal.
    /// </summary>
    /// <param name="sender">Where the event was raised.</param>
    /// <param name="e">Request to remove a notification by ID.</param>
    public delegate void RemoveViewNotificationEventHandler(object sender, RemoveNotificationEventArgs e);

    /// <summary>
    /// Handler for sync/checkin related events.
    /// </summary>
    /// <param name="sender">Where the event was raised.</param>
    /// <param name="e">Detail information about the sync/checkin action.</param>
    public delegate void SyncCheckinActionEventHandler(object sender, SyncCheckinActionEventArgs e);

    /// <summary>
    /// Handler for link clicks in a notification.
    /// </summary>
    /// <param name="sender">Where the event was raised.</param>
    /// <param name="e">Data associated with the link that was clicked.</param>
    public delegate void ResultLinkEventHandler(object sender, ResultLinkEventArgs e);
}
