/*
 * Creates and reads FILING_TASKS rows, each tying a filing request to one e-mail and one location,
 * and tracks their status and tries. InsertRow adds a task for SIDs already stored in
 * FILING_EMAILS and FILING_LOCATIONS; the readers join each task to its request, e-mail and
 * location, either as typed tasks through ReadTasks or, in the five-argument Select, as pending
 * requests grouped per id with their e-mails and monikers. The update methods set status and retry
 * counts per task, per request or per e-mail and moniker, and Delete clears aged tasks together
 * with the TRACKER_JOBS rows that point at them.
 */
using iManEMMCommonObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace TORDETOR
{
    public static partial class Table
    {
        /// <summary>
        /// FILING_TASKS: one task per e-mail and location of a filing request, read together
        /// with its request, e-mail and location.
        /// </summary>
        public static class FilingTasks
        {
            /// <summary>
            /// Ends with a space so callers can append a WHERE clause directly; its column names
            /// are the ones ReadTasks reads, so the two change together. The inner joins leave out
            /// any task whose request, e-mail or location row is missing.
            /// </summary>
            private const string SELECT_TASKS = @"SELECT t.SID, t.RequestID, e.EMail, e.SearchKey, e.Description, r.StoreEntryID,
                r.FolderEntryID, r.FilingOptions, l.Moniker, l.DBName, r.RequestTime, t.RetryCount, t.FilingDocumentID, t.TaskStatus
                FROM FILING_TASKS t JOIN FILING_REQUEST r ON r.SID = t.RequestID
                JOIN FILING_EMAILS e ON e.SID = t.EMailID JOIN FILING_LOCATIONS l ON l.SID = t.LocationID ";

            /// <summary>
            /// Adds a pending task; returns its SID (the existing one for a known triple).
            /// </summary>
            public static string InsertRow(IConnection connection, string sRequestID, string sEmailSID, string sLocationSID)
            {
                // OR IGNORE turns an insert that a uniqueness rule rejects into a no-op, and the
                // SID is then read back by the triple, so a repeated call returns the row already
                // there instead of failing.
                connection.ExecuteNonQuery(@"INSERT OR IGNORE INTO FILING_TASKS(RequestID, EMailID, LocationID, RetryCount, TaskStatus)
                    VALUES(@RequestID, @EMailID, @LocationID, 0, @TaskStatus)", ParametersBuilder.CreateInstance()
                        .Add("RequestID", sRequestID).Add("EMailID", sEmailSID).Add("LocationID", sLocationSID)
                        .Add("TaskStatus", DbType.Int32, (int)Status.PENDING));
                return connection.GetValue("SELECT SID FROM FILING_TASKS WHERE RequestID = @RequestID AND EMailID = @EMailID AND LocationID = @LocationID",
                    ParametersBuilder.CreateInstance().Add("RequestID", sRequestID).Add("EMailID", sEmailSID).Add("LocationID", sLocationSID), "SID");
            }

            /// <summary>
            /// The pending tasks of the requests below the retry limit, at most nMaxRows.
            /// </summary>
            public static iManEMMCommonObjects.FilingTasks Select(IConnection connection, List<int> listRequestIds, int nRetryCount, int nMaxRows)
            {
                // The id placeholders from IdParameters are spliced into the IN list; the status,
                // retry limit and row limit are added to the same builder so all bind in one
                // statement.
                ParametersBuilder param = IdParameters(listRequestIds, out string sTags);
                // A null status or retry count counts as 0, and the retry test is strict: with
                // nRetryCount 3, tasks tried 0, 1 or 2 times come back and one tried 3 times does
                // not.
                return ReadTasks(SelectRows(connection, SELECT_TASKS + "WHERE t.RequestID IN (" + sTags + @")
                    AND COALESCE(t.TaskStatus, 0) = @Pending AND COALESCE(t.RetryCount, 0) < @RetryCount ORDER BY t.SID LIMIT @MaxRows",
                    param.Add("Pending", DbType.Int32, (int)Status.PENDING).Add("RetryCount", DbType.Int32, nRetryCount).Add("MaxRows", DbType.Int32, nMaxRows)));
            }

            /// <summary>
            /// Every task of the e-mail, known by entry id or search key, whatever its status.
            /// </summary>
            public static iManEMMCommonObjects.FilingTasks SelectByEntryIdOrSearchKey(IConnection connection, string sEntryId, string sSearchKey, int nMaxRows)
            {
                // No status or retry filter applies here, so tasks in any state are returned; a
                // task matching both keys still appears once.
                return ReadTasks(SelectRows(connection, SELECT_TASKS + "WHERE e.EMail = @EntryId OR e.SearchKey = @SearchKey ORDER BY t.SID LIMIT @MaxRows",
                    ParametersBuilder.CreateInstance().Add("EntryId", sEntryId).Add("SearchKey", sSearchKey).Add("MaxRows", DbType.Int32, nMaxRows)));
            }

            public static Dictionary<int, Hashtable> Select(IConnection connection, int nLastRequestID, int nRetryCount, int nMaxRows)
            {
                // DateTime.MinValue as the cutoff makes the date condition as loose as it can be.
                return Select(connection, nLastRequestID, nRetryCount, nMaxRows, DateTime.MinValue);
            }

            /// <summary>
            /// The pending requests after nLastRequestID, below the retry limit and made since
            /// dtNotOlderThan, at most nMaxRows; each keyed by its id, with its columns, the
            /// e-mails ("EMails") and the location monikers ("Monikers") of its tasks.
            /// </summary>
            public static Dictionary<int, Hashtable> Select(IConnection connection, int nLastRequestID, int nRetryCount, int nMaxRows, DateTime dtNotOlderThan)
            {
                // Filled once per request id; the first row seen for a request supplies its column
                // values.
                var dictRequests = new Dictionary<int, Hashtable>();
                // The LIMIT sits in the subquery, so it counts requests, not tasks: nMaxRows 10
                // yields at most 10 requests however many tasks each has. The inner joins leave
                // out requests without tasks, and only the request's own status and retry count
                // are tested, not its tasks'. The cutoff goes to universal time because requests
                // are stamped with DateTime.UtcNow.
                DataRowCollection rows = SelectRows(connection, @"SELECT r.SID, r.FolderEntryID, r.StoreEntryID, r.ServerName, r.FilingOptions,
                    r.RetryCount, r.RequestTime, r.FolderInfo_SID, r.SentItem, e.EMail, l.Moniker
                    FROM FILING_REQUEST r JOIN FILING_TASKS t ON t.RequestID = r.SID
                    JOIN FILING_EMAILS e ON e.SID = t.EMailID JOIN FILING_LOCATIONS l ON l.SID = t.LocationID
                    WHERE r.SID IN (SELECT SID FROM FILING_REQUEST WHERE SID > @LastRequestID AND COALESCE(TaskStatus, 0) = @Pending
                    AND COALESCE(RetryCount, 0) < @RetryCount AND RequestTime >= @NotOlderThan ORDER BY SID LIMIT @MaxRows)
                    ORDER BY r.SID, t.SID", ParametersBuilder.CreateInstance()
                        .Add("LastRequestID", DbType.Int32, nLastRequestID)
                        .Add("Pending", DbType.Int32, (int)Status.PENDING)
                        .Add("RetryCount", DbType.Int32, nRetryCount)
                        .Add("NotOlderThan", DbType.DateTime, dtNotOlderThan.ToUniversalTime())
                        .Add("MaxRows", DbType.Int32, nMaxRows));
                // A failed read gives an empty dictionary rather than null.
                if (rows != null)
                {
                    foreach (DataRow row in rows)
                    {
                        int nRequestID = ToInt(row["SID"]);
                        // Rows arrive ordered by request and then task, so each request's rows are
                        // adjacent; the dictionary lookup groups them either way.
                        if (!dictRequests.TryGetValue(nRequestID, out Hashtable htRequest))
                        {
                            htRequest = new Hashtable
                            {
                                { "RequestID", nRequestID },
                                { "FolderEntryID", ToText(row["FolderEntryID"]) },
                                { "StoreEntryID", ToText(row["StoreEntryID"]) },
                                { "ServerName", ToText(row["ServerName"]) },
                                { "FilingOptions", ToInt(row["FilingOptions"]) },
                                { "RetryCount", ToInt(row["RetryCount"]) },
                                { "RequestTime", ToDate(row["RequestTime"]) },
                                { "FolderInfo_SID", ToInt(row["FolderInfo_SID"]) },
                                { "SentItem", ToInt(row["SentItem"]) },
                                { "EMails", new List<string>() },
                                { "Monikers", new List<string>() }
                            };
                            dictRequests.Add(nRequestID, htRequest);
                        }
                        // E-mails and monikers are deduplicated separately, so their pairing is
                        // lost: tasks A to X, A to Y and B to X give EMails [A, B] and Monikers
                        // [X, Y].
                        AddOnce((List<string>)htRequest["EMails"], ToText(row["EMail"]));
                        AddOnce((List<string>)htRequest["Monikers"], ToText(row["Moniker"]));
                    }
                }
                return dictRequests;
            }

            /// <summary>
            /// Counts one more try on every task of the request.
            /// </summary>
            public static int IncrementRetryCount(IConnection connection, int nRequestID)
            {
                // Every task of the request gains one try, whatever its status; a null count
                // becomes 1. The return is the number of tasks changed.
                return connection.ExecuteNonQuery("UPDATE FILING_TASKS SET RetryCount = COALESCE(RetryCount, 0) + 1 WHERE RequestID = @RequestID",
                    ParametersBuilder.CreateInstance().Add("RequestID", DbType.Int32, nRequestID));
            }

            /// <summary>
            /// Sets the task's status and the document it was filed as.
            /// </summary>
            public static int UpdateStatus(IConnection connection, IFilingTask filingTask, int nStatus)
            {
                // FilingDocumentID is written from the task on each call, replacing any stored
                // value along with the status.
                return connection.ExecuteNonQuery("UPDATE FILING_TASKS SET TaskStatus = @TaskStatus, FilingDocumentID = @FilingDocumentID WHERE SID = @SID",
                    ParametersBuilder.CreateInstance().Add("TaskStatus", DbType.Int32, nStatus)
                        .Add("FilingDocumentID", filingTask.FilingDocumentID).Add("SID", DbType.Int32, filingTask.TaskID));
            }

            public static int UpdateStatus(IConnection connection, int nRequestID, int nStatus)
            {
                // Sets every task of the request, whatever its current status.
                return connection.ExecuteNonQuery("UPDATE FILING_TASKS SET TaskStatus = @TaskStatus WHERE RequestID = @RequestID",
                    ParametersBuilder.CreateInstance().Add("TaskStatus", DbType.Int32, nStatus).Add("RequestID", DbType.Int32, nRequestID));
            }

            /// <summary>
            /// Sets the status of the request's task for one e-mail and location moniker.
            /// </summary>
            public static int UpdateStatus(IConnection connection, int nRequestID, int nStatus, string sLocation, string sEmail)
            {
                // The e-mail is looked up within the request, but the moniker across all
                // locations, so a moniker stored under several databases matches each of them;
                // when nothing matches, 0 rows change.
                return connection.ExecuteNonQuery(@"UPDATE FILING_TASKS SET TaskStatus = @TaskStatus WHERE RequestID = @RequestID
                    AND LocationID IN (SELECT SID FROM FILING_LOCATIONS WHERE Moniker = @Location)
                    AND EMailID IN (SELECT SID FROM FILING_EMAILS WHERE RequestID = @RequestID AND EMail = @EMail)",
                    ParametersBuilder.CreateInstance().Add("TaskStatus", DbType.Int32, nStatus).Add("RequestID", DbType.Int32, nRequestID)
                        .Add("Location", sLocation).Add("EMail", sEmail));
            }

            public static bool AllTasksCompleted(IConnection connection, int nRequestID)
            {
                // Any task whose status is not COMPLETED, a null status counting as 0, makes this
                // false; a request with no tasks gives true.
                return !connection.AnyRowsReturned("SELECT SID FROM FILING_TASKS WHERE RequestID = @RequestID AND COALESCE(TaskStatus, 0) <> @Completed",
                    ParametersBuilder.CreateInstance().Add("RequestID", DbType.Int32, nRequestID).Add("Completed", DbType.Int32, (int)Status.COMPLETED));
            }

            /// <summary>
            /// Removes the tasks (with their tracker jobs) of requests made more than the given
            /// number of days ago; returns how many tasks went.
            /// </summary>
            public static int Delete(IConnection connection, int nDaysInAge)
            {
                // The subquery picks tasks by their request's age, so the request, its e-mails and
                // its other rows are left in place.
                const string OLD_TASKS = "(SELECT t.SID FROM FILING_TASKS t JOIN FILING_REQUEST r ON r.SID = t.RequestID WHERE r.RequestTime < @Before)";
                // Computed once so both statements remove the same set of tasks even if the clock
                // moves between them.
                DateTime dtBefore = DateTime.UtcNow.AddDays(-nDaysInAge);
                // Tracker jobs go first so none are left pointing at a deleted task.
                connection.ExecuteNonQuery("DELETE FROM TRACKER_JOBS WHERE FilingTaskId IN " + OLD_TASKS,
                    ParametersBuilder.CreateInstance().Add("Before", DbType.DateTime, dtBefore));
                return connection.ExecuteNonQuery("DELETE FROM FILING_TASKS WHERE SID IN " + OLD_TASKS,
                    ParametersBuilder.CreateInstance().Add("Before", DbType.DateTime, dtBefore));
            }

            private static iManEMMCommonObjects.FilingTasks ReadTasks(DataRowCollection rows)
            {
                // Null passes through when the read failed; an empty result gives an empty
                // collection.
                if (rows == null)
                {
                    return null;
                }
                var tasks = new iManEMMCommonObjects.FilingTasks();
                foreach (DataRow row in rows)
                {
                    tasks.Add(new FilingTask
                    {
                        TaskID = ToInt(row["SID"]),
                        RequestID = ToInt(row["RequestID"]),
                        EMailEntryId = ToText(row["EMail"]),
                        SearchKey = ToText(row["SearchKey"]),
                        Description = ToText(row["Description"]),
                        StoreID = ToText(row["StoreEntryID"]),
                        FolderID = ToText(row["FolderEntryID"]),
                        FilingOptions = ToInt(row["FilingOptions"]),
                        LocationMoniker = ToText(row["Moniker"]),
                        Database = ToText(row["DBName"]),
                        RequestTime = ToDate(row["RequestTime"]),
                        RetryCount = ToInt(row["RetryCount"]),
                        FilingDocumentID = ToText(row["FilingDocumentID"]),
                        TaskStatus = ToInt(row["TaskStatus"])
                    });
                }
                return tasks;
            }

            private static void AddOnce(List<string> list, string sValue)
            {
                // Keeps first-seen order; the check is ordinal and case-sensitive, so values
                // differing only in case are both kept.
                if (!list.Contains(sValue))
                {
                    list.Add(sValue);
                }
            }
        }
    }
}
