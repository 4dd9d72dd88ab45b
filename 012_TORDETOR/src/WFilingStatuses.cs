/*
 * Applies a status or retry change chosen by which keys the parameter hashtable holds. A non-empty
 * RetryCountIDs list takes precedence, then a non-empty ProcessedIDs list, then a RequestID-based
 * update whose form depends on ServerSide. Missing TaskStatus defaults to PENDING, missing
 * ServerSide to AGENT, and missing RequestID to 0. Values of the wrong type throw, since nothing
 * here catches.
 */
using weldaVo.IWInterfaces;
using System.Collections;
using System.Collections.Generic;

namespace TORDETOR
{
    public static class WFilingStatuses
    {
        public static int Update(IConnection connection, Hashtable htParams)
        {
            var totalCount = -1;

            int nStatus = htParams["TaskStatus"] != null ? System.Convert.ToInt32(htParams["TaskStatus"].ToString()) : (int)Status.PENDING;
            int serverSide = htParams["ServerSide"] != null ? System.Convert.ToInt32(htParams["ServerSide"].ToString()) : (int)ServerSide.AGENT;
            int requestId = htParams["RequestID"] != null ? System.Convert.ToInt32(htParams["RequestID"].ToString()) : 0;

            // The cast requires a List<int>; any other type stored under these keys throws
            // InvalidCastException.
            var retryCountIDs = htParams["RetryCountIDs"] != null ? (List<int>)htParams["RetryCountIDs"] : null;
            var processedIDs = htParams["ProcessedIDs"] != null ? (List<int>)htParams["ProcessedIDs"] : null;

            if (retryCountIDs != null && retryCountIDs.Count > 0)
            {
                // Agent-side retries are counted on requests, and other sides count retries on
                // tasks.
                if (serverSide == (int)ServerSide.AGENT)
                {
                    totalCount = WFilingRequests.IncrementRetryCount(connection, retryCountIDs);
                }
                else
                {
                    totalCount = WFilingTasks.IncrementRetryCount(connection, retryCountIDs);
                }
            }
            else if (processedIDs != null && processedIDs.Count > 0)
            {
                // Only requests whose tasks and jobs are all completed get the new status; if none
                // qualify, the result is 0 and nothing is updated.
                var completedIDs = WFilingRequests.GetCompletedRequests(connection, processedIDs);
                if (completedIDs.Count > 0)
                {
                    totalCount = Table.FilingRequest.UpdateStatus(connection, completedIDs, nStatus);
                }
                else
                {
                    totalCount = 0;
                }
            }
            else if (serverSide == (int)ServerSide.AGENT)
            {
                // The agent-side result adds the two counts, so one request row and three task
                // rows give 4.
                totalCount = Table.FilingRequest.UpdateStatus(connection, requestId, nStatus);
                totalCount += Table.FilingTasks.UpdateStatus(connection, requestId, nStatus);
            }
            else
            {
                // Missing Location or EMail become empty strings and are passed on as filters.
                var sLocation = htParams["Location"] != null ? htParams["Location"].ToString() : "";
                var sEmail = htParams["EMail"] != null ? htParams["EMail"].ToString() : "";

                totalCount = Table.FilingTasks.UpdateStatus(connection, requestId, nStatus, sLocation, sEmail);
            }

            return totalCount;
        }


    }
}
