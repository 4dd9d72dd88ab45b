/*
 * Foreground queuing through OOM or MAPI, or background queuing through MAPI.
 */
namespace dalveMex
{
    public enum QueuingMethod
    {
        QueueInForegroundUsingOOM,
        QueueInForegroundUsingMAPI,
        QueueInBackgroundUsingMapi
    }
}
