using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>Date ranges of a mailbox still to be synchronised.</summary>
    public interface IWMailboxSyncCatchUp
    {
        int Count { get; }
        bool Add(string server, string database, DateTime createDateFrom, DateTime createDateTo);
        void Remove(int sid);
        bool Update(int sid, DateTime from, DateTime to);
        Tuple<int, DateTime, DateTime> Select(string server, string database);
    }
}
