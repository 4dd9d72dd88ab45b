/*
 * When marking as queued applies: always, never, or not on Exchange Online.
 */
namespace dalveMex
{
    public enum MarkAsQueuedCondition
    {
        Always,
        NotIfExchangeOnline,
        Never
    }
}
