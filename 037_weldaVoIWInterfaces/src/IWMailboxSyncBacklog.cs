/*
 * Declares a per-server backlog of email profiles awaiting mailbox sync: callers add profiles,
 * select them by server and database, update their retry counts and remove them.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>Email profiles waiting to be synchronised with a mailbox.</summary>
    public interface IWMailboxSyncBacklog
    {
        int Count { get; }
        bool Add(string server, IWEmailProfile[] profiles);
        void Remove(string server, IWEmailProfile[] profiles);
        void UpdateRetryCount(string server, IWEmailProfile[] profiles);
        IWEmailProfile[] Select(string server, string database, int count);
        void Remove(int retryCount);
    }
}
