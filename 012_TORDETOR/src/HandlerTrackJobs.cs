/*
 * Tracker-job storage calls over a shared ConnectionHandler, following the same pattern as the
 * filing-request handler: take the lock and open, make the call, log, then release and close.
 * Exceptions are logged and swallowed, and each method returns a default instead: an empty or
 * partly filled collection, or false. GetPendingTrackerRequestIds also regroups the flat job list
 * by request id for the caller.
 */
using iManEMMCommonObjects;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using System.Collections.Generic;

namespace TORDETOR
{
    public class HandlerTrackJobs : ITrackerJobs
    {
        private readonly ConnectionHandler m_oConnectionHandler;

        private HandlerTrackJobs(ConnectionHandler connectionHandler)
        {
            m_oConnectionHandler = connectionHandler;
        }

        public static ITrackerJobs GetInstance(ConnectionHandler connectionHandler)
        {
            return new HandlerTrackJobs(connectionHandler);
        }

        public TrackerJobs GetAllTrackerJobs(List<int> requestIds, int nMaxRetryCount)
        {
            TrackerJobs jobList = new TrackerJobs();

            try
            {
                // One lock covers the whole loop, so jobs for all request ids are read without
                // other users of the handler interleaving.
                m_oConnectionHandler.SetMutexAndOpenConnection();
                foreach (int requestId in requestIds)
                {
                    // Jobs are appended per request id in list order. If a later id throws, the
                    // jobs already gathered are still returned; a null list is caught and gives an
                    // empty result.
                    jobList.AddRange(Table.TrackerJobs.GetTrackerJobs(m_oConnectionHandler.Connection, requestId, nMaxRetryCount));
                }
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }
            finally
            {
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }

            return jobList;
        }

        public Dictionary<int, TrackerJobs> GetPendingTrackerRequestIds(int nMaxRetryCount)
        {
            Dictionary<int, TrackerJobs> jobsHashTable = new Dictionary<int, TrackerJobs>();

            try
            {
                TrackerJobs allJobs;
                m_oConnectionHandler.SetMutexAndOpenConnection();
                allJobs = Table.TrackerJobs.GetPendingTrackerRequestIds(m_oConnectionHandler.Connection, nMaxRetryCount);
                // Groups by RequestId while keeping job order: jobs with request ids 5, 7, 5 give
                // 5 mapped to the first and third jobs and 7 mapped to the second.
                foreach (ITrackerJob trackerJob in allJobs.GetJobs())
                {
                    // Creates the bucket the first time a request id is seen, so the Add below
                    // always has a list.
                    if (!jobsHashTable.ContainsKey(trackerJob.RequestId))
                    {
                        jobsHashTable[trackerJob.RequestId] = new TrackerJobs();
                    }
                    jobsHashTable[trackerJob.RequestId].Add(trackerJob);
                }
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }
            finally
            {
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }

            return jobsHashTable;
        }

        public bool IncrementTrackerJobRetryCount(int nJobID)
        {
            bool bIncrementeRetryCount = false;

            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();
                // False when the call throws; otherwise the table method's own result.
                bIncrementeRetryCount = Table.TrackerJobs.IncrementRetryCount(m_oConnectionHandler.Connection, nJobID);
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }
            finally
            {
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }

            return bIncrementeRetryCount;
        }

        public bool SetDocumentIdOnTrackerJob(int nFilingTaskSID, string sDocumentID)
        {
            bool bSetDocumentId = false;

            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();
                // nFilingTaskSID and sDocumentID go to SetDocumentId unchanged; the result is
                // false if that call throws.
                bSetDocumentId = Table.TrackerJobs.SetDocumentId(m_oConnectionHandler.Connection, nFilingTaskSID, sDocumentID);
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }
            finally
            {
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }

            return bSetDocumentId;
        }

        public bool UpdateTrackerJobStatus(int nJobID, int nStatus)
        {
            bool bStatusUpdated = false;

            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();
                // The status is passed as a raw int; no range is checked here.
                bStatusUpdated = Table.TrackerJobs.UpdateStatus(m_oConnectionHandler.Connection, nJobID, nStatus);
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }
            finally
            {
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }

            return bStatusUpdated;
        }
    }
}
