namespace IMan.Forms
{
    /// <summary>
    /// The values of the MarkAsQueuedBeforeFiling setting: when messages are marked as queued
    /// before they are filed.
    /// </summary>
    public static class MarkAsQueuedBeforeFilingTypes
    {
        public const int Always = 0;
        public const int Online = 1;
        public const int Never = 2;
    }
}
