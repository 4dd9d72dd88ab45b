/*
 * Declares the task operations of the filing queue: deleting tasks by an age in days, looking them
 * up by entry id or search key or by request ids, reading them per request, raising retry counts
 * for one request or many, and setting a task's status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using iManEMMCommonObjects;

namespace TORDETOR
{
    /// <summary>
    /// The filing queue's tasks: one per e-mail and location of a request.
    /// </summary>
    public interface IFilingTasksQueryHandler
    {
        int Delete(int nDaysInAge);

        IFilingTasks SelectByEntryIdOrSearchKey(string sEntryId, string sSearchKey, int nMaxRows);

        FilingTasks SelectAll(List<int> listRequestIds, int nRetryCount, int nMaxRows);

        /// <summary>
        /// The second overload below takes the same arguments plus a DateTime bound.
        /// </summary>
        Dictionary<int, Hashtable> Select(int nLastRequestID, int nRetryCount, int nMaxRows);

        Dictionary<int, Hashtable> Select(int nLastRequestID, int nRetryCount, int nMaxRows, DateTime dtNotOlderThan);

        bool IncrementRetryCount(int nFilingRequestID);

        bool IncrementRetryCount(List<int> listFilingRequestIds);

        int UpdateStatus(IFilingTask filingTask, int taskStatus);
    }
}
