using System;
using System.Collections.Generic;
using System.Data;

namespace TORDETOR
{
    public static partial class Table
    {
        /// <summary>
        /// FILING_REQUEST: one request to file e-mails of a mail folder to locations; its
        /// e-mails, tasks and tracker jobs hang off it and go with it.
        /// </summary>
        public static class FilingRequest
        {
            /// <summary>
            /// Adds a pending request; returns its SID, or an empty string.
            /// </summary>
            public static string InsertRow(IConnection connection, string sFolderEntryID, string sStoreEntryID, string sFilingOptions, int nFolderInfoSID, string sServerName)
            {
                int.TryParse(sFilingOptions, out int nFilingOptions);
                return InsertAndGetSID(connection, @"INSERT INTO FILING_REQUEST(FolderEntryID, StoreEntryID, ServerName, FilingOptions,
                    RetryCount, TaskStatus, RequestTime, FolderInfo_SID) VALUES(@FolderEntryID, @StoreEntryID, @ServerName, @FilingOptions,
                    0, @TaskStatus, @RequestTime, @FolderInfo_SID)", ParametersBuilder.CreateInstance()
                        .Add("FolderEntryID", sFolderEntryID)
                        .Add("StoreEntryID", sStoreEntryID)
                        .Add("ServerName", sServerName)
                        .Add("FilingOptions", DbType.Int32, nFilingOptions)
                        .Add("TaskStatus", DbType.Int32, (int)Status.PENDING)
                        .Add("RequestTime", DbType.DateTime, DateTime.UtcNow)
                        .Add("FolderInfo_SID", DbType.Int32, nFolderInfoSID));
            }

            /// <summary>
            /// Removes the requests with their e-mails, tasks and tracker jobs; false when the
            /// requests could not be removed.
            /// </summary>
            public static bool Delete(IConnection connection, List<int> listRequestIds)
            {
                return DeleteRequests(connection, listRequestIds) >= 0;
            }

            /// <summary>
            /// Removes the requests made more than the given number of days ago, with all that
            /// hangs off them; returns how many requests went.
            /// </summary>
            public static int DeleteOldFilingRequests(IConnection connection, int nNoOfDaysBeforeDelete)
            {
                var listOld = new List<int>();
                DataRowCollection rows = SelectRows(connection, "SELECT SID FROM FILING_REQUEST WHERE RequestTime < @Before",
                    ParametersBuilder.CreateInstance().Add("Before", DbType.DateTime, DateTime.UtcNow.AddDays(-nNoOfDaysBeforeDelete)));
                if (rows == null || rows.Count == 0)
                {
                    return 0;
                }
                foreach (DataRow row in rows)
                {
                    listOld.Add(ToInt(row["SID"]));
                }
                FilingProfile.Delete(connection, listOld);
                return DeleteRequests(connection, listOld);
            }

            /// <summary>
            /// The highest request SID as text; empty when there is no request.
            /// </summary>
            public static string GetLastRequestID(IConnection connection)
            {
                return connection.GetValue("SELECT MAX(SID) AS SID FROM FILING_REQUEST", "SID");
            }

            /// <summary>
            /// The newest request that files the e-mail to the location, given by moniker or by
            /// the request's mail folder; 0 when there is none.
            /// </summary>
            public static int GetRequestID(IConnection connection, string sEmailEntryID, string sLocation)
            {
                int nRequestID = connection.GetValueAsInt(@"SELECT t.RequestID AS RequestID FROM FILING_TASKS t
                    JOIN FILING_EMAILS e ON e.SID = t.EMailID JOIN FILING_LOCATIONS l ON l.SID = t.LocationID
                    JOIN FILING_REQUEST r ON r.SID = t.RequestID
                    WHERE e.EMail = @EMail AND (l.Moniker = @Location OR r.FolderEntryID = @Location)
                    ORDER BY t.RequestID DESC LIMIT 1", ParametersBuilder.CreateInstance().Add("EMail", sEmailEntryID).Add("Location", sLocation), "RequestID");
                return Math.Max(nRequestID, 0);
            }

            public static int IncrementRetryCount(IConnection connection, int nRequestID)
            {
                return connection.ExecuteNonQuery("UPDATE FILING_REQUEST SET RetryCount = COALESCE(RetryCount, 0) + 1 WHERE SID = @SID",
                    ParametersBuilder.CreateInstance().Add("SID", DbType.Int32, nRequestID));
            }

            public static int UpdateStatus(IConnection connection, List<int> listRequestIds, int nStatus)
            {
                ParametersBuilder param = IdParameters(listRequestIds, out string sTags);
                return connection.ExecuteNonQuery("UPDATE FILING_REQUEST SET TaskStatus = @TaskStatus WHERE SID IN (" + sTags + ")",
                    param.Add("TaskStatus", DbType.Int32, nStatus));
            }

            public static int UpdateStatus(IConnection connection, int nRequestID, int nStatus)
            {
                return connection.ExecuteNonQuery("UPDATE FILING_REQUEST SET TaskStatus = @TaskStatus WHERE SID = @SID",
                    ParametersBuilder.CreateInstance().Add("TaskStatus", DbType.Int32, nStatus).Add("SID", DbType.Int32, nRequestID));
            }

            /// <summary>
            /// Children first, as the foreign keys are not enforced on every connection.
            /// </summary>
            private static int DeleteRequests(IConnection connection, List<int> listRequestIds)
            {
                string[] arrChildren =
                {
                    "DELETE FROM TRACKER_JOBS WHERE FilingTaskId IN (SELECT SID FROM FILING_TASKS WHERE RequestID IN ({0}))",
                    "DELETE FROM TRACKER_CONTEXTS WHERE RequestId IN ({0})",
                    "DELETE FROM FILING_TASKS WHERE RequestID IN ({0})",
                    "DELETE FROM FILING_EMAILS WHERE RequestID IN ({0})"
                };
                string sTags;
                foreach (string sChild in arrChildren)
                {
                    ParametersBuilder childParam = IdParameters(listRequestIds, out sTags);
                    connection.ExecuteNonQuery(string.Format(sChild, sTags), childParam);
                }
                ParametersBuilder param = IdParameters(listRequestIds, out sTags);
                return connection.ExecuteNonQuery("DELETE FROM FILING_REQUEST WHERE SID IN (" + sTags + ")", param);
            }
        }
    }
}
