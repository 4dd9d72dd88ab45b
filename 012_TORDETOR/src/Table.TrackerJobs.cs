/*
 * Reads and updates tracker jobs, each tied to a tracker context that carries its request and its
 * place among tasks. A job enters the two read methods only once SetDocumentId has stored its
 * document. IncrementRetryCount moves it toward the retry limit that SELECT_PENDING excludes, and
 * UpdateStatus with the completed value removes it from both reads. AllJobsCompleted checks status
 * alone, so a job past the retry limit still counts as not done.
 */
using iManEMMCommonObjects;
using System.Data;

namespace TORDETOR
{
    public static partial class Table
    {
        /// <summary>
        /// TRACKER_JOBS with their TRACKER_CONTEXTS: the tracker tasks to create once a filing
        /// task's e-mail has become a document. A job is pending while its status is not
        /// completed, its document is known and it is below the retry limit.
        /// </summary>
        public static class TrackerJobs
        {
            /// <summary>
            /// The trailing space lets callers append AND or ORDER BY. NULL Status and RetryCount
            /// count as 0: with nMaxRetryCount 3, a job at 2 tries is read and one at 3 is not. The
            /// customer comes through a LEFT JOIN, so a context with no customer row still yields a
            /// job, with CustomerId null.
            /// </summary>
            private const string SELECT_PENDING = @"SELECT j.SID, c.RequestId, j.FilingTaskId, j.DocumentId, j.Umid, cu.CustomerId,
                c.LibraryId, c.MatterWorkId, c.TrackerId, c.ContextType, c.ParentType, c.PreviousTaskId, c.NextTaskId, c.ParentTaskId,
                c.CreateAt, c.Level, c.Options
                FROM TRACKER_JOBS j JOIN TRACKER_CONTEXTS c ON c.SID = j.TrackerContextId
                LEFT JOIN TRACKER_CUSTOMER_IDS cu ON cu.SID = c.CustomerId
                WHERE COALESCE(j.Status, 0) <> @Completed AND j.DocumentId IS NOT NULL AND COALESCE(j.RetryCount, 0) < @MaxRetryCount ";

            public static iManEMMCommonObjects.TrackerJobs GetTrackerJobs(IConnection connection, int nRequestId, int nMaxRetryCount)
            {
                // Gives the pending jobs of one request, in SID order.
                return ReadJobs(SelectRows(connection, SELECT_PENDING + "AND c.RequestId = @RequestId ORDER BY j.SID",
                    PendingParameters(nMaxRetryCount).Add("RequestId", DbType.Int32, nRequestId)));
            }

            public static iManEMMCommonObjects.TrackerJobs GetPendingTrackerRequestIds(IConnection connection, int nMaxRetryCount)
            {
                // Uses the same filter with no request condition, so it gives the pending jobs of
                // every request, in SID order.
                return ReadJobs(SelectRows(connection, SELECT_PENDING + "ORDER BY j.SID", PendingParameters(nMaxRetryCount)));
            }

            public static bool IncrementRetryCount(IConnection connection, int nJobID)
            {
                // True only when exactly one row changed, so an unknown job id gives false.
                return connection.ExecuteNonQuery("UPDATE TRACKER_JOBS SET RetryCount = COALESCE(RetryCount, 0) + 1 WHERE SID = @SID",
                    ParametersBuilder.CreateInstance().Add("SID", DbType.Int32, nJobID)) == 1;
            }

            /// <summary>
            /// Sets the document on the filing task's jobs; false when the task has none.
            /// </summary>
            public static bool SetDocumentId(IConnection connection, int nFilingTaskSID, string sDocumentID)
            {
                // Every job of the filing task gets the same document id, and a non-null value
                // makes those jobs visible to the pending reads.
                return connection.ExecuteNonQuery("UPDATE TRACKER_JOBS SET DocumentId = @DocumentId WHERE FilingTaskId = @FilingTaskId",
                    ParametersBuilder.CreateInstance().Add("DocumentId", sDocumentID).Add("FilingTaskId", DbType.Int32, nFilingTaskSID)) > 0;
            }

            public static bool UpdateStatus(IConnection connection, int nJobID, int nStatus)
            {
                // True only when exactly one row changed. Setting Status.COMPLETED takes the job
                // out of SELECT_PENDING and AllJobsCompleted.
                return connection.ExecuteNonQuery("UPDATE TRACKER_JOBS SET Status = @Status WHERE SID = @SID",
                    ParametersBuilder.CreateInstance().Add("Status", DbType.Int32, nStatus).Add("SID", DbType.Int32, nJobID)) == 1;
            }

            /// <summary>
            /// True when no job of the request is left to do (also when it has none).
            /// </summary>
            public static bool AllJobsCompleted(IConnection connection, int nRequestId)
            {
                // A job counts as open on status alone, with NULL status read as 0. Neither
                // DocumentId nor RetryCount is checked here.
                return !connection.AnyRowsReturned(@"SELECT j.SID FROM TRACKER_JOBS j JOIN TRACKER_CONTEXTS c ON c.SID = j.TrackerContextId
                    WHERE c.RequestId = @RequestId AND COALESCE(j.Status, 0) <> @Completed",
                    ParametersBuilder.CreateInstance().Add("RequestId", DbType.Int32, nRequestId).Add("Completed", DbType.Int32, (int)Status.COMPLETED));
            }

            private static ParametersBuilder PendingParameters(int nMaxRetryCount)
            {
                // Status.COMPLETED is cast to int to match the Int32 parameter that SELECT_PENDING
                // compares with.
                return ParametersBuilder.CreateInstance().Add("Completed", DbType.Int32, (int)Status.COMPLETED).Add("MaxRetryCount", DbType.Int32, nMaxRetryCount);
            }

            private static iManEMMCommonObjects.TrackerJobs ReadJobs(DataRowCollection rows)
            {
                // A failed query gives null rows and so an empty collection.
                var jobs = new iManEMMCommonObjects.TrackerJobs();
                if (rows != null)
                {
                    foreach (DataRow row in rows)
                    {
                        // Null columns become 0 through ToInt and null through ToText, so a
                        // missing Level or Options reads as 0.
                        jobs.Add(new TrackerJob
                        {
                            JobId = ToInt(row["SID"]),
                            RequestId = ToInt(row["RequestId"]),
                            FilingTaskId = ToInt(row["FilingTaskId"]),
                            DocumentId = ToText(row["DocumentId"]),
                            Umid = ToText(row["Umid"]),
                            CustomerId = ToText(row["CustomerId"]),
                            LibraryId = ToText(row["LibraryId"]),
                            MatterWorkId = ToText(row["MatterWorkId"]),
                            TrackerId = ToText(row["TrackerId"]),
                            ContextType = ToInt(row["ContextType"]),
                            ParentType = ToInt(row["ParentType"]),
                            PreviousTaskId = ToText(row["PreviousTaskId"]),
                            NextTaskId = ToText(row["NextTaskId"]),
                            ParentTaskId = ToText(row["ParentTaskId"]),
                            CreateAt = ToText(row["CreateAt"]),
                            Level = ToInt(row["Level"]),
                            Options = ToInt(row["Options"])
                        });
                    }
                }
                return jobs;
            }
        }
    }
}
