namespace weldaVo.iwAgent
{
    /// <summary>
    /// Settings that determine how the iwAgent reacts to user actions and service events
    /// </summary>
    public enum EDisplayedOption
    {
#pragma warning disable CS1591
        /// <summary>
        /// Values are explicit, zero to seven; a new option takes the next free number.
        /// </summary>
        ShowAllNotifications = 0,
        ShowAttentionsOnly = 1,
        ShowNoNotifications = 2,
        AutoDownloadUpdate = 3,
        SelectedUpdateChannel = 4,
        Debug = 5,
        Dump = 6,
#pragma warning restore CS1591
        CloudRole = 7
    };
}
