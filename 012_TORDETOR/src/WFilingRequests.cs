/*
 * Creates filing requests and their child rows, and supports retry counting and completion checks
 * for them. Insert writes the request row first, because its id ties the email, task and profile
 * rows to it. Locations are inserted on their own, and tasks are then made from the email SIDs and
 * locations. Any exception during Insert is logged, and the method returns an empty string.
 */
using TORVARO.Common;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using weldaVo.Utilities;

namespace TORDETOR
{
    public static class WFilingRequests
    {
        /// <summary>
        /// The result is the sum of the rows each call reports. It is 0 for a null connection or
        /// list, and each id is updated as its own call.
        /// </summary>
        public static int IncrementRetryCount(IConnection connection, List<int> listRequestIDs)
        {
            var updated = 0;
            if (connection != null && listRequestIDs != null)
            {
                foreach (var id in listRequestIDs)
                {
                    updated += Table.FilingRequest.IncrementRetryCount(connection, id);
                }
            }
            return updated;
        }

        public static int GetRequestID(IConnection connection, string sEmailEntryID, string sFolderSID)
        {
            int rid = 0;
            // The result is 0 when the connection is null or either key is empty, without
            // querying.
            if (connection != null && !string.IsNullOrEmpty(sEmailEntryID) && !string.IsNullOrEmpty(sFolderSID))
            {
                rid = Table.FilingRequest.GetRequestID(connection, sEmailEntryID, sFolderSID);
            }
            return rid;
        }

        public static string Insert(IConnection connection, Hashtable htInputParams, Hashtable[] htEMails, IWEnumerableProfile profile) 
        {
            Log.TraceEnter();
            string sRequestID = string.Empty;

            try
            {
                //List of Hashtables for each destination with the product usage parameters
                if (htInputParams != null && htEMails != null && htEMails.Length > 0)
                {
                    var inputDestinations = InputParser.GetDestinations(htInputParams);
                    if (inputDestinations != null)
                    {
                        var requestFolderEntryID = InputParser.GetValueByName(htInputParams, "FolderEntryID");
                        var requestStoreEntryID = InputParser.GetValueByName(htInputParams, "StoreEntryID");
                        var requestFilingOptions = InputParser.GetValueByName(htInputParams, "FilingOptions");
                        var sFolderSID = InputParser.GetValueByName(htInputParams, "FolderInfo_SID");
                        var sServerName = InputParser.GetValueByName(htInputParams, "ServerName");

                        // A non-numeric FolderInfo_SID throws here, before any row is inserted;
                        // the catch logs it and Insert returns an empty string.
                        var folderSID = !string.IsNullOrEmpty(sFolderSID) ? Convert.ToInt32(sFolderSID) : 0;
                        var sNewRequestID = Table.FilingRequest.InsertRow(connection, requestFolderEntryID,
                            requestStoreEntryID, requestFilingOptions, folderSID, sServerName);

                        if (sNewRequestID != string.Empty)
                        {
                            // Locations are inserted before tasks because WFilingTasks pairs every
                            // email SID with every location SID.
                            var listLocations = WFilingLocations.InsertMultiple(connection, inputDestinations);
                            var listEmailSIDs = WFilingEmails.InsertMultiple(connection, htEMails, sNewRequestID);
                            WFilingTasks.InsertMultiple(connection, sNewRequestID, listEmailSIDs, listLocations, sServerName);

                            //Marking stuff
                            if (profile != null)
                            {
                                int nRequestId;
                                // The profile is stored only when the new request id parses as a
                                // positive integer.
                                if (int.TryParse(sNewRequestID, out nRequestId) && nRequestId > 0)
                                {
                                    Table.FilingProfile.InsertProfile(connection, nRequestId, profile);
                                }
                            }
                            // The id is returned only after the child inserts; if any step above
                            // throws first, the result stays empty.
                            sRequestID = sNewRequestID;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
            }
            Log.TraceExit();
            return sRequestID;
        }


        public static List<int> GetCompletedRequests(IConnection connection, List<int> listProcessedIDs)
        {
            List<int> listProcessed = new List<int>();
            foreach (int nId in listProcessedIDs)
            {
                // An id is kept only when both its tasks and its tracker jobs are all completed;
                // input order is preserved.
                if (Table.FilingTasks.AllTasksCompleted(connection, nId) &&
                    Table.TrackerJobs.AllJobsCompleted(connection, nId))
                {
                    listProcessed.Add(nId);
                }
            }
            return listProcessed;
        }
    }
}
