using System.Collections.Generic;
using iManEMMCommonObjects;

namespace TORDETOR
{
    /// <summary>
    /// The tracker jobs of the filing queue: one per filing task whose location has a tracker
    /// context.
    /// </summary>
    public interface ITrackerJobs
    {
        TrackerJobs GetAllTrackerJobs(List<int> requestIds, int nMaxRetryCount);

        Dictionary<int, TrackerJobs> GetPendingTrackerRequestIds(int nMaxRetryCount);

        bool IncrementTrackerJobRetryCount(int nJobID);

        bool SetDocumentIdOnTrackerJob(int nFilingTaskSID, string sDocumentID);

        bool UpdateTrackerJobStatus(int nJobID, int nStatus);
    }
}
