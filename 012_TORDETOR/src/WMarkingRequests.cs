/*
 * Adds, selects, retries and marks marking requests through the table layer. A single Add
 * validates the input, skips duplicates, inserts, and looks up the new SID. The list form runs
 * these adds in one transaction and counts the ones that succeed. MarkItemsToDelete marks requests
 * for deletion and increments their retry counts.
 */
using TORVARO.Common;
using System.Collections;
using System.Collections.Generic;

namespace TORDETOR
{
    public static class WMarkingRequests
    {

        /// <summary>
        /// The result sums the counts reported per id, and is 0 for a null connection or list.
        /// </summary>
        public static int IncrementRetryCount(IConnection connection, List<long> listRequestIDs)
        {
            var updated = 0;
            if (connection != null && listRequestIDs != null)
            {
                foreach (var id in listRequestIDs)
                {
                    updated += Table.MarkingRequests.IncrementRetryCount(connection, id);
                }
            }
            return updated;
        }

        public static int Add(IConnection connection, Hashtable MarkingRequest)
        {
            // The result stays -1 for invalid input, an existing row, or an insert that did not
            // affect exactly one row.
            var nSID = -1;
            if (connection != null && MarkingRequest != null)
            {
                var input = new InputParserMarkingRequests(MarkingRequest);
                if (input.Validate())
                {
                    if (!Table.MarkingRequests.RowExists(connection, input))
                    {
                        if (Table.MarkingRequests.Insert(connection, input, 1) == 1)
                        {
                            // The SID is read back after the insert by matching the same input,
                            // since the insert call reports only a row count.
                            nSID = Table.MarkingRequests.GetSID(connection, input);
                        }
                    }
                }
            }
            return nSID;
        }

        public static int Add(IConnection connection, List<Hashtable> listMarkingRequests)
        {
            var changes = 0;
            if (connection != null && listMarkingRequests != null)
            {
                // Inserts happen in one transaction; each failed Add returns -1 and is not
                // counted in the total.
                using (var tran = connection.StartTransaction())
                {
                    foreach (var mrReq in listMarkingRequests)
                    {
                        if (Add(connection, mrReq) != -1)
                        {
                            changes++;
                        }
                    }
                    tran.Commit();
                }
            }
            return changes;
        }
        public static List<Hashtable> Select(IConnection connection, Hashtable htSearchParams)
        {
            List<Hashtable> listMarkingRequests = null;
            if (connection != null && htSearchParams != null)
            {
                // Values read with "as string" become null when not strings, and any missing or
                // empty key returns an empty list without querying.
                string storeEntryId = htSearchParams["StoreEntryId"] as string;
                string folderEntryId = htSearchParams["FolderEntryId"] as string;
                string workServerName = htSearchParams["WorkServerName"] as string;
                string workDbName = htSearchParams["WorkDatabaseName"] as string;

                if (!string.IsNullOrEmpty(storeEntryId) && !string.IsNullOrEmpty(folderEntryId) && !string.IsNullOrEmpty(workServerName) && !string.IsNullOrEmpty(workDbName))
                {
                    listMarkingRequests = Table.MarkingRequests.Select(connection, storeEntryId, folderEntryId, workServerName, workDbName);
                }
            }
            // Callers always get a list, never null.
            return ((listMarkingRequests != null) ? listMarkingRequests : new List<Hashtable>());
        }

        public static bool MarkItemsToDelete(IConnection connection, List<long> listRequestIds)
        {
            var ret = false;
            if (connection != null && listRequestIds != null && listRequestIds.Count > 0)
            {
                // The retry increment runs even if marking fell short. The result is true only
                // when both counts equal the list length, so marking 3 of 3 and incrementing 2
                // gives false.
                var mrMarked = Table.MarkingRequests.MarkForDeletion(connection, listRequestIds);
                var mrIncrCnt = IncrementRetryCount(connection, listRequestIds);
                ret = (mrMarked == listRequestIds.Count && mrIncrCnt == listRequestIds.Count);
            }
            return ret;

        }
    }
}
