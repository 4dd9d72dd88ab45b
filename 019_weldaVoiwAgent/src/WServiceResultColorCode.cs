namespace weldaVo.iwAgent
{
    /// <summary>
    /// Completion states that can be displayed.
    /// </summary>
    public enum WServiceResultColorCode
    {
        /// <summary>
        /// Successful completion color.
        /// </summary>
        Success,

        /// <summary>
        /// Failed completion color (This is what gets people's attention).
        /// </summary>
        Failure,

        /// <summary>
        /// Could not talk to ITW.
        /// </summary>
        Offline
    }
}
