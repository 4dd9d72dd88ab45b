/*
 * Adds to the work timer an abstract DoWork step that reports success.
 */
namespace iwWCS
{
    /// <summary>
    /// BaseServiceAgent
    /// </summary>
    public abstract class BaseServiceAgent : BaseWorkTimer, IServiceBroker
    {
        public abstract bool DoWork();
    }
}
