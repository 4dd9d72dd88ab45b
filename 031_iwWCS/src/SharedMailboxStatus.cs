/*
 * Progress states, with Unknown first so it is the default zero value.
 */
namespace iwWCS
{
    public enum SharedMailboxStatus
    {
        Unknown,
        Started,
        Completed
    }
}
