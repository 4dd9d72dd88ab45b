/*
 * Records tracker work for filing tasks in the local database. GetTrackerCustomerSID stores the
 * server's tracker customer in TRACKER_CUSTOMER_IDS and returns its SID, and callers pass that SID
 * to Insert. Insert finds or creates the TRACKER_CONTEXTS row for a request and destination pair,
 * then adds a pending TRACKER_JOBS row that links the task to that context. Insert does nothing
 * when the customer SID is not positive, so the -1 from GetTrackerCustomerSID stops every job.
 * Both methods read the context from the destination's DestinationInfo through InputParser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace TORDETOR
{
    /// <summary>
    /// Records the tracker jobs of a filing request. A destination may carry a tracker context
    /// (key "TrackerContext"): a Hashtable under the TRACKER_CONTEXTS column names, with the
    /// tracker customer in "CustomerId". Each filing task to such a destination gets one job.
    /// </summary>
    public static class WTrackerJobs
    {
        /// <summary>
        /// The SID of the server's tracker customer, taken from the first destination that names
        /// one and added or updated; -1 when no destination does.
        /// </summary>
        public static int GetTrackerCustomerSID(IConnection connection, List<FilingLocation> listLocations, string sServerName)
        {
            // The loop stops at the first destination with a non-empty CustomerId, so when two
            // destinations name different customers only the first one is stored.
            foreach (FilingLocation location in listLocations)
            {
                string sCustomerId = GetContextValue(location, "CustomerId");
                if (!string.IsNullOrEmpty(sCustomerId))
                {
                    // ON CONFLICT(ServerName) turns a repeat for the same server into an update of
                    // CustomerId on the existing row, so the SID read next does not change for
                    // that server.
                    connection.ExecuteNonQuery(@"INSERT INTO TRACKER_CUSTOMER_IDS(ServerName, CustomerId) VALUES(@ServerName, @CustomerId)
                        ON CONFLICT(ServerName) DO UPDATE SET CustomerId = excluded.CustomerId",
                        ParametersBuilder.CreateInstance().Add("ServerName", sServerName).Add("CustomerId", sCustomerId));
                    return connection.GetValueAsInt("SELECT SID FROM TRACKER_CUSTOMER_IDS WHERE ServerName = @ServerName",
                        ParametersBuilder.CreateInstance().Add("ServerName", sServerName), "SID");
                }
            }
            // An empty list also ends here.
            return -1;
        }

        /// <summary>
        /// Adds the job of one filing task, with the request's context for the destination when
        /// it is the first. Does nothing for a destination without a tracker context.
        /// </summary>
        public static void Insert(IConnection connection, FilingLocation location, string sServerName, string strRequestID, string sTaskSID, int nCustomerSID)
        {
            Hashtable htContext = InputParser.GetTrackerContext(location.DestinationInfo);
            // A missing context, a customer SID of -1 or 0, or an empty task SID (InsertAndGetSID
            // returns one when nothing was inserted) means no context and no job.
            if (htContext == null || nCustomerSID <= 0 || string.IsNullOrEmpty(sTaskSID))
            {
                return;
            }

            // Each call makes a new builder with the pair's key, so the parameters the insert adds
            // stay out of the look-ups.
            Func<ParametersBuilder> key = () => ParametersBuilder.CreateInstance().Add("RequestId", strRequestID).Add("LocationId", location.SID);
            string sContextSID = connection.GetValue("SELECT SID FROM TRACKER_CONTEXTS WHERE RequestId = @RequestId AND LocationId = @LocationId", key(), "SID");
            // Only the first task of a request to this destination creates the context; later
            // tasks reuse its SID.
            if (string.IsNullOrEmpty(sContextSID))
            {
                // GetNumber turns a missing or non-numeric value into 0. The task IDs and CreateAt
                // go in as their raw text, or null when absent.
                connection.ExecuteNonQuery(@"INSERT INTO TRACKER_CONTEXTS(RequestId, LocationId, CustomerId, LibraryId, MatterWorkId, TrackerId,
                    ContextType, ParentType, PreviousTaskId, NextTaskId, ParentTaskId, CreateAt, Level, Options)
                    VALUES(@RequestId, @LocationId, @CustomerId, @LibraryId, @MatterWorkId, @TrackerId, @ContextType, @ParentType,
                    @PreviousTaskId, @NextTaskId, @ParentTaskId, @CreateAt, @Level, @Options)", key()
                        .Add("CustomerId", DbType.Int32, nCustomerSID)
                        .Add("LibraryId", InputParser.GetValueByName(htContext, "LibraryId"))
                        .Add("MatterWorkId", InputParser.GetValueByName(htContext, "MatterWorkId"))
                        .Add("TrackerId", InputParser.GetValueByName(htContext, "TrackerId"))
                        .Add("ContextType", DbType.Int32, GetNumber(htContext, "ContextType"))
                        .Add("ParentType", DbType.Int32, GetNumber(htContext, "ParentType"))
                        .Add("PreviousTaskId", htContext["PreviousTaskId"]?.ToString())
                        .Add("NextTaskId", htContext["NextTaskId"]?.ToString())
                        .Add("ParentTaskId", htContext["ParentTaskId"]?.ToString())
                        .Add("CreateAt", htContext["CreateAt"]?.ToString())
                        .Add("Level", DbType.Int32, GetNumber(htContext, "Level"))
                        .Add("Options", DbType.Int32, GetNumber(htContext, "Options")));
                // The SID is read again by its key. If the insert failed, it stays empty and no
                // job is added below.
                sContextSID = connection.GetValue("SELECT SID FROM TRACKER_CONTEXTS WHERE RequestId = @RequestId AND LocationId = @LocationId", key(), "SID");
            }

            if (!string.IsNullOrEmpty(sContextSID))
            {
                // Each job gets a new GUID written as 32 hex digits without hyphens ("N" format),
                // and its retry count starts at 0.
                connection.ExecuteNonQuery(@"INSERT INTO TRACKER_JOBS(FilingTaskId, TrackerContextId, Umid, RetryCount, Status)
                    VALUES(@FilingTaskId, @TrackerContextId, @Umid, 0, @Status)", ParametersBuilder.CreateInstance()
                        .Add("FilingTaskId", sTaskSID)
                        .Add("TrackerContextId", sContextSID)
                        .Add("Umid", Guid.NewGuid().ToString("N"))
                        .Add("Status", DbType.Int32, (int)Status.PENDING));
            }
        }

        private static string GetContextValue(FilingLocation location, string sName)
        {
            // DestinationInfo is parsed again on every call; a destination without a tracker
            // context gives null.
            Hashtable htContext = InputParser.GetTrackerContext(location.DestinationInfo);
            return htContext != null ? InputParser.GetValueByName(htContext, sName) : null;
        }

        private static int GetNumber(Hashtable htContext, string sName)
        {
            // "3" gives 3; a missing value, "" or "abc" give 0.
            return int.TryParse(InputParser.GetValueByName(htContext, sName), out int nValue) ? nValue : 0;
        }
    }
}
