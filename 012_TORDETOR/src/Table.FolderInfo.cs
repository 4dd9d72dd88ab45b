/*
 * Keeps FOLDER_INFO, the queue of requests to file a whole mail folder into a work folder, and
 * reads the GUID from DATABASE_VERSION. InsertFolderInfo records a request with no tries and the
 * current universal time; GetFoldersRequests returns the requests in a given status under the
 * retry limit as CFolderInfo objects, and the update methods set status and tries by SID. Delete
 * removes aged requests by their RequestTime.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace TORDETOR
{
    public static partial class Table
    {
        /// <summary>
        /// FOLDER_INFO: requests to file a whole mail folder to a work folder.
        /// </summary>
        public static class FolderInfo
        {
            /// <summary>
            /// Adds the request; returns its SID, or -1.
            /// </summary>
            public static int InsertFolderInfo(IConnection connection, CFolderInfo oFolderInfo)
            {
                // The status comes from the caller rather than being forced to pending, and the
                // retry count starts at 0.
                string sSID = InsertAndGetSID(connection, @"INSERT INTO FOLDER_INFO(OutlookFolderID, StoreID, WorkFolderID, Copy, RequestTime,
                    RetryCount, TaskStatus) VALUES(@OutlookFolderID, @StoreID, @WorkFolderID, @Copy, @RequestTime, 0, @TaskStatus)",
                    ParametersBuilder.CreateInstance()
                        .Add("OutlookFolderID", oFolderInfo.m_sOutlookFolderEntryID)
                        .Add("StoreID", oFolderInfo.m_sStoreEntryID)
                        .Add("WorkFolderID", oFolderInfo.m_sWorkFolderID)
                        .Add("Copy", DbType.Int32, oFolderInfo.m_bCopy ? 1 : 0)
                        .Add("RequestTime", DbType.DateTime, DateTime.UtcNow)
                        .Add("TaskStatus", DbType.Int32, oFolderInfo.m_nTaskStatus));
                // Any SID text that does not parse as an integer becomes -1.
                return int.TryParse(sSID, out int nSID) ? nSID : -1;
            }

            /// <summary>
            /// The requests in the given status below the retry limit, oldest first.
            /// </summary>
            public static List<CFolderInfo> GetFoldersRequests(IConnection connection, int nTaskStatus, int nRetryCount)
            {
                // Null status and retry count count as 0, and the retry test is strict: with
                // nRetryCount 5, requests tried up to 4 times come back, oldest SID first.
                DataRowCollection rows = SelectRows(connection, @"SELECT SID, OutlookFolderID, StoreID, WorkFolderID, Copy, TaskStatus FROM FOLDER_INFO
                    WHERE COALESCE(TaskStatus, 0) = @TaskStatus AND COALESCE(RetryCount, 0) < @RetryCount ORDER BY SID",
                    ParametersBuilder.CreateInstance().Add("TaskStatus", DbType.Int32, nTaskStatus).Add("RetryCount", DbType.Int32, nRetryCount));
                // A failed read gives null; no matching rows give an empty list.
                if (rows == null)
                {
                    return null;
                }
                var listFolders = new List<CFolderInfo>();
                foreach (DataRow row in rows)
                {
                    // m_nRequestID takes the row's SID, and any non-zero Copy reads as true,
                    // matching the 1 or 0 InsertFolderInfo stores.
                    listFolders.Add(new CFolderInfo
                    {
                        m_nRequestID = ToInt(row["SID"]),
                        m_sOutlookFolderEntryID = ToText(row["OutlookFolderID"]),
                        m_sStoreEntryID = ToText(row["StoreID"]),
                        m_sWorkFolderID = ToText(row["WorkFolderID"]),
                        m_bCopy = ToInt(row["Copy"]) != 0,
                        m_nTaskStatus = ToInt(row["TaskStatus"])
                    });
                }
                return listFolders;
            }

            /// <summary>
            /// Puts every request back to pending.
            /// </summary>
            public static int UpdateTaskStatus(IConnection connection)
            {
                // No WHERE clause: every row goes back to pending, whatever its status; the return
                // is the number of rows changed.
                return connection.ExecuteNonQuery("UPDATE FOLDER_INFO SET TaskStatus = @TaskStatus",
                    ParametersBuilder.CreateInstance().Add("TaskStatus", DbType.Int32, (int)Status.PENDING));
            }

            public static int UpdateTaskStatus(IConnection connection, long nFolderInfoSID, int nTaskStatus)
            {
                // The SID is bound as a 64-bit integer to match the long parameter.
                return connection.ExecuteNonQuery("UPDATE FOLDER_INFO SET TaskStatus = @TaskStatus WHERE SID = @SID",
                    ParametersBuilder.CreateInstance().Add("TaskStatus", DbType.Int32, nTaskStatus).Add("SID", DbType.Int64, nFolderInfoSID));
            }

            public static int UpdateRetryCount(IConnection connection, long nFolderInfoSID, int nRetryCount)
            {
                // Writes the count given rather than adding to it, so the caller passes the new
                // total.
                return connection.ExecuteNonQuery("UPDATE FOLDER_INFO SET RetryCount = @RetryCount WHERE SID = @SID",
                    ParametersBuilder.CreateInstance().Add("RetryCount", DbType.Int32, nRetryCount).Add("SID", DbType.Int64, nFolderInfoSID));
            }

            /// <summary>
            /// Removes the requests made more than the given number of days ago.
            /// </summary>
            public static int Delete(IConnection connection, int nDaysInAge)
            {
                // Only FOLDER_INFO rows go; FILING_REQUEST rows that name them in FolderInfo_SID
                // are left as they are.
                return connection.ExecuteNonQuery("DELETE FROM FOLDER_INFO WHERE RequestTime < @Before",
                    ParametersBuilder.CreateInstance().Add("Before", DbType.DateTime, DateTime.UtcNow.AddDays(-nDaysInAge)));
            }
        }

        /// <summary>
        /// DATABASE_VERSION, as SchemaManager stamps it.
        /// </summary>
        public static class DatabaseInfo
        {
            public static string GetDatabaseGUID(IConnection connection)
            {
                // LIMIT 1 takes a single row if the table holds several.
                return connection.GetValue("SELECT GUID FROM DATABASE_VERSION LIMIT 1", "GUID");
            }
        }
    }
}
