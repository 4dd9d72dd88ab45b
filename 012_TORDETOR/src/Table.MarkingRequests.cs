/*
 * Keeps the requests to mark filed messages in the mailbox, each named by the five columns of KEY.
 * RowExists, GetSID and Insert all build those five values through KeyParameters, so a request is
 * found by exactly the values it was added with. Select lists a folder's requests.
 * IncrementRetryCount, MarkForDeletion and Delete then work on REQUEST_ID values: the first counts
 * another attempt, the second sets RequestStatus and the third removes rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace TORDETOR
{
    public static partial class Table
    {
        /// <summary>
        /// FILING_REQUESTS of the WCS database: messages filed by the service that still have to
        /// be marked as filed (or deleted) in the mailbox. A request is known by its message,
        /// folder, store, server and database; it is returned as a Hashtable keyed by column.
        /// </summary>
        public static class MarkingRequests
        {
            /// <summary>
            /// All five must match. This is the lookup for RowExists and GetSID, and it mirrors the
            /// values Insert writes from the same KeyParameters.
            /// </summary>
            private const string KEY = @"MessageEntryId = @MessageEntryId AND FolderEntryId = @FolderEntryId AND StoreEntryId = @StoreEntryId
                AND WorkServerName = @WorkServerName AND WorkDatabaseName = @WorkDatabaseName";

            /// <summary>
            /// The value marking a request for deletion (RequestStatus).
            /// </summary>
            private const int TO_BE_DELETED = 1;

            public static bool RowExists(IConnection connection, InputParserMarkingRequests input)
            {
                return connection.AnyRowsReturned("SELECT REQUEST_ID FROM FILING_REQUESTS WHERE " + KEY, KeyParameters(input));
            }

            /// <summary>
            /// Adds the request with the given retry count; returns the rows added.
            /// </summary>
            public static int Insert(IConnection connection, InputParserMarkingRequests input, int nRetryCount)
            {
                // LastRetryTime is stamped with the current UTC time at insert. RetryCount comes
                // from the caller's argument, while RequestStatus and the other values come from
                // the input.
                return connection.ExecuteNonQuery(@"INSERT INTO FILING_REQUESTS(StoreEntryId, FolderEntryId, MessageEntryId, WorkServerName,
                    WorkDatabaseName, WorkFolderId, DocumentId, FilingOptions, FilingDate, FilingLocation, FilingFolder, FilingStatus,
                    FilingStatusCode, DeleteAfterFiling, RetryCount, LastRetryTime, RequestStatus)
                    VALUES(@StoreEntryId, @FolderEntryId, @MessageEntryId, @WorkServerName, @WorkDatabaseName, @WorkFolderId, @DocumentId,
                    @FilingOptions, @FilingDate, @FilingLocation, @FilingFolder, @FilingStatus, @FilingStatusCode, @DeleteAfterFiling,
                    @RetryCount, @LastRetryTime, @RequestStatus)",
                    KeyParameters(input)
                        .Add("WorkFolderId", input.WorkFolderId)
                        .Add("DocumentId", input.DocumentId)
                        .Add("FilingOptions", input.FilingOptions)
                        .Add("FilingDate", input.FilingDate)
                        .Add("FilingLocation", input.FilingLocation)
                        .Add("FilingFolder", input.FilingFolder)
                        .Add("FilingStatus", input.FilingStatus)
                        .Add("FilingStatusCode", DbType.Int32, input.FilingStatusCode)
                        .Add("DeleteAfterFiling", DbType.Int32, input.DeleteAfterFiling)
                        .Add("RetryCount", DbType.Int32, nRetryCount)
                        .Add("LastRetryTime", DbType.DateTime, DateTime.UtcNow)
                        .Add("RequestStatus", DbType.Int32, input.RequestStatus));
            }

            /// <summary>
            /// The id of the request; -1 when there is none.
            /// </summary>
            public static int GetSID(IConnection connection, InputParserMarkingRequests input)
            {
                return connection.GetValueAsInt("SELECT REQUEST_ID FROM FILING_REQUESTS WHERE " + KEY, KeyParameters(input), "REQUEST_ID");
            }

            /// <summary>
            /// The requests of one mail folder on one server and database, oldest first.
            /// </summary>
            public static List<Hashtable> Select(IConnection connection, string sStoreEntryId, string sFolderEntryId, string sWorkServerName, string sWorkDatabaseName)
            {
                var listRequests = new List<Hashtable>();
                // Unlike KEY, the message id is not part of this filter, so every request of the
                // folder is listed, in ascending REQUEST_ID. SELECT * copies whatever columns the
                // table has.
                DataRowCollection rows = SelectRows(connection, @"SELECT * FROM FILING_REQUESTS WHERE StoreEntryId = @StoreEntryId
                    AND FolderEntryId = @FolderEntryId AND WorkServerName = @WorkServerName AND WorkDatabaseName = @WorkDatabaseName
                    ORDER BY REQUEST_ID", ParametersBuilder.CreateInstance()
                        .Add("StoreEntryId", sStoreEntryId)
                        .Add("FolderEntryId", sFolderEntryId)
                        .Add("WorkServerName", sWorkServerName)
                        .Add("WorkDatabaseName", sWorkDatabaseName));
                // A failed query gives null rows and so an empty list, not an exception.
                if (rows != null)
                {
                    foreach (DataRow row in rows)
                    {
                        var htRequest = new Hashtable();
                        foreach (DataColumn column in row.Table.Columns)
                        {
                            // Each column name becomes a key. DBNull becomes null, so callers test
                            // for null rather than DBNull.Value.
                            htRequest[column.ColumnName] = row.IsNull(column) ? null : row[column];
                        }
                        listRequests.Add(htRequest);
                    }
                }
                return listRequests;
            }

            public static int IncrementRetryCount(IConnection connection, long nRequestId)
            {
                // Adds one to RetryCount and restamps LastRetryTime with UTC now. It returns the
                // rows changed: 1 for a known id and 0 for an unknown one.
                return connection.ExecuteNonQuery("UPDATE FILING_REQUESTS SET RetryCount = RetryCount + 1, LastRetryTime = @LastRetryTime WHERE REQUEST_ID = @RequestId",
                    ParametersBuilder.CreateInstance().Add("LastRetryTime", DbType.DateTime, DateTime.UtcNow).Add("RequestId", DbType.Int64, nRequestId));
            }

            public static int MarkForDeletion(IConnection connection, List<long> listRequestIds)
            {
                // IdParameters turns the ids into one parameter each and gives back the tag list
                // for the IN clause. RequestStatus is then added to the same builder.
                ParametersBuilder param = IdParameters(listRequestIds, out string sTags);
                return connection.ExecuteNonQuery("UPDATE FILING_REQUESTS SET RequestStatus = @RequestStatus WHERE REQUEST_ID IN (" + sTags + ")",
                    param.Add("RequestStatus", DbType.Int32, TO_BE_DELETED));
            }

            public static int Delete(IConnection connection, List<long> listRequestIds)
            {
                // Uses the same id parameters as MarkForDeletion and returns the number of rows
                // deleted.
                ParametersBuilder param = IdParameters(listRequestIds, out string sTags);
                return connection.ExecuteNonQuery("DELETE FROM FILING_REQUESTS WHERE REQUEST_ID IN (" + sTags + ")", param);
            }

            private static ParametersBuilder KeyParameters(InputParserMarkingRequests input)
            {
                return ParametersBuilder.CreateInstance()
                    .Add("MessageEntryId", input.MessageEntryId)
                    .Add("FolderEntryId", input.FolderEntryId)
                    .Add("StoreEntryId", input.StoreEntryId)
                    .Add("WorkServerName", input.WorkServerName)
                    .Add("WorkDatabaseName", input.WorkDatabaseName);
            }
        }
    }
}
