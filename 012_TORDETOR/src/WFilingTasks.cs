/*
 * Creates and maintains filing tasks. InsertMultiple makes one task row and one tracker job for
 * each pair of email and location. IncrementRetryCount applies all its increments inside one
 * transaction. Delete purges tasks and folder info by age.
 */
using weldaVo.IWInterfaces;
using System.Collections.Generic;

namespace TORDETOR
{
    public static class WFilingTasks
    {

        public static void InsertMultiple(IConnection connection, string strRequestID, List<string> listEmailSIDs, List<FilingLocation> listLocations, string sServerName)
        {
            if (connection != null && !string.IsNullOrEmpty(strRequestID) && listEmailSIDs != null && listLocations != null && !string.IsNullOrEmpty(sServerName))
            {
                // The tracker customer SID is looked up once and shared by every job created
                // below.
                int tcSID = WTrackerJobs.GetTrackerCustomerSID(connection, listLocations, sServerName); 

                // Two emails and three locations give six task rows and six tracker jobs.
                foreach (string sEmailSID in listEmailSIDs)
                {
                    foreach (FilingLocation location in listLocations)
                    {
                        string taskSID = Table.FilingTasks.InsertRow(connection, strRequestID, sEmailSID, location.SID);
                        WTrackerJobs.Insert(connection, location, sServerName, strRequestID, taskSID, tcSID);
                    }
                }
            }
        }

        public static int IncrementRetryCount(IConnection connection, List<int> listRequestIDs)
        {
            var updated = 0;
            if (connection != null && listRequestIDs != null)
            {
                // Commit is called only after every id has been incremented, and the summed count
                // is returned after that.
                using (ITransaction tran = connection.StartTransaction())
                {
                    foreach (var id in listRequestIDs)
                    {
                        updated += Table.FilingTasks.IncrementRetryCount(connection, id);
                    }
                    tran.Commit();
                }
            }
            return updated;
        }

        public static int Delete(IConnection connection, int nDaysInAge)
        {
            int nRetValue = -1;
            if (connection != null)
            {
                // Only the task delete count is returned; the folder-info delete result is not
                // used, and -1 means a null connection.
                nRetValue = Table.FilingTasks.Delete(connection, nDaysInAge);
                Table.FolderInfo.Delete(connection, nDaysInAge);
            }
            return nRetValue;
        }

    }
}
