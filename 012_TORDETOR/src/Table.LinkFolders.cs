/*
 * Stores links between mail folders and work folders in LINK_FOLDERS and reads them back as
 * CLinkFolder objects. Add and Update bind the same six named parameters through Parameters, with
 * Update finding a row by mail folder and database; the readers append a condition to the shared
 * SELECT and map the rows in Select. Delete and DeleteAll remove links by database, by one link's
 * three keys, or all at once.
 */
using System.Collections.Generic;
using System.Data;

namespace TORDETOR
{
    public static partial class Table
    {
        /// <summary>
        /// LINK_FOLDERS: mail folders linked to work folders, each mail folder once per
        /// database.
        /// </summary>
        public static class LinkFolders
        {
            /// <summary>
            /// Ends with a space so a WHERE or ORDER BY clause can follow directly; its columns are
            /// the ones Select maps.
            /// </summary>
            private const string SELECT = "SELECT FolderEntryID, StoreEntryID, FolderName, DatabaseName, FolderID, ServerSid FROM LINK_FOLDERS ";

            public static bool Add(IConnection connection, string sFolderEntryID, string sStoreEntryID, string sFolderName, string sDatabaseName, string sFolderID, long serverSID)
            {
                // True only when exactly one row was inserted.
                return connection.ExecuteNonQuery(@"INSERT INTO LINK_FOLDERS(FolderEntryID, StoreEntryID, FolderName, DatabaseName, FolderID, ServerSid)
                    VALUES(@FolderEntryID, @StoreEntryID, @FolderName, @DatabaseName, @FolderID, @ServerSid)",
                    Parameters(sFolderEntryID, sStoreEntryID, sFolderName, sDatabaseName, sFolderID, serverSID)) == 1;
            }

            /// <summary>
            /// Updates the link of the mail folder in the database.
            /// </summary>
            public static int Update(IConnection connection, string sFolderEntryID, string sStoreEntryID, string sFolderName, string sFolderID, string sDatabaseName, long serverSID)
            {
                // Update takes sFolderID before sDatabaseName, unlike Add, yet passes them to
                // Parameters in Parameters' own order, so each binds to its name. The row is found
                // by mail folder and database, so its work folder and server can change; the
                // return is the rows changed, 0 when no link matches.
                return connection.ExecuteNonQuery(@"UPDATE LINK_FOLDERS SET StoreEntryID = @StoreEntryID, FolderName = @FolderName,
                    FolderID = @FolderID, ServerSid = @ServerSid WHERE FolderEntryID = @FolderEntryID AND DatabaseName = @DatabaseName",
                    Parameters(sFolderEntryID, sStoreEntryID, sFolderName, sDatabaseName, sFolderID, serverSID));
            }

            public static bool Exists(IConnection connection, string sFolderEntryID, string sDatabaseName, string sFolderID)
            {
                // All three keys must match, so a mail folder linked to another work folder in the
                // same database does not count.
                return connection.AnyRowsReturned("SELECT SID FROM LINK_FOLDERS WHERE FolderEntryID = @FolderEntryID AND DatabaseName = @DatabaseName AND FolderID = @FolderID",
                    ParametersBuilder.CreateInstance().Add("FolderEntryID", sFolderEntryID).Add("DatabaseName", sDatabaseName).Add("FolderID", sFolderID));
            }

            public static List<CLinkFolder> GetAllLinkFolders(IConnection connection)
            {
                // An empty builder, as the condition uses no parameters.
                return Select(connection, "ORDER BY SID", ParametersBuilder.CreateInstance());
            }

            public static List<CLinkFolder> GetLinkFolders(IConnection connection, string sDatabaseName)
            {
                return Select(connection, "WHERE DatabaseName = @DatabaseName ORDER BY SID", ParametersBuilder.CreateInstance().Add("DatabaseName", sDatabaseName));
            }

            /// <summary>
            /// The links to one work folder.
            /// </summary>
            public static List<CLinkFolder> GetLinkFolder(IConnection connection, string sFolderID)
            {
                // Spans every database, since only the work folder id is matched.
                return Select(connection, "WHERE FolderID = @FolderID ORDER BY SID", ParametersBuilder.CreateInstance().Add("FolderID", sFolderID));
            }

            public static int Delete(IConnection connection, string sDatabaseName)
            {
                // Removes every link in that database and returns how many went.
                return connection.ExecuteNonQuery("DELETE FROM LINK_FOLDERS WHERE DatabaseName = @DatabaseName",
                    ParametersBuilder.CreateInstance().Add("DatabaseName", sDatabaseName));
            }

            /// <summary>
            /// Removes the link of the mail folder to the work folder.
            /// </summary>
            public static int Delete(IConnection connection, string sDatabaseName, string sFolderID, string sOutlookFolderID)
            {
                // Matches a single link by database, work folder and mail folder entry id.
                return connection.ExecuteNonQuery("DELETE FROM LINK_FOLDERS WHERE DatabaseName = @DatabaseName AND FolderID = @FolderID AND FolderEntryID = @FolderEntryID",
                    ParametersBuilder.CreateInstance().Add("DatabaseName", sDatabaseName).Add("FolderID", sFolderID).Add("FolderEntryID", sOutlookFolderID));
            }

            public static int DeleteAll(IConnection connection)
            {
                // No condition: every link in every database is removed.
                return connection.ExecuteNonQuery("DELETE FROM LINK_FOLDERS");
            }

            private static ParametersBuilder Parameters(string sFolderEntryID, string sStoreEntryID, string sFolderName, string sDatabaseName, string sFolderID, long serverSID)
            {
                // Shared by Add and Update so both bind the same names; ServerSid is bound as a
                // 64-bit integer.
                return ParametersBuilder.CreateInstance()
                    .Add("FolderEntryID", sFolderEntryID)
                    .Add("StoreEntryID", sStoreEntryID)
                    .Add("FolderName", sFolderName)
                    .Add("DatabaseName", sDatabaseName)
                    .Add("FolderID", sFolderID)
                    .Add("ServerSid", DbType.Int64, serverSID);
            }

            private static List<CLinkFolder> Select(IConnection connection, string sCondition, ParametersBuilder param)
            {
                DataRowCollection rows = SelectRows(connection, SELECT + sCondition, param);
                // A failed read gives null; no matching rows give an empty list.
                if (rows == null)
                {
                    return null;
                }
                var listFolders = new List<CLinkFolder>();
                foreach (DataRow row in rows)
                {
                    // A null ServerSid reads as 0; the text columns go through ToText.
                    listFolders.Add(new CLinkFolder
                    {
                        m_strFolderEntryID = ToText(row["FolderEntryID"]),
                        m_strStoreEntryID = ToText(row["StoreEntryID"]),
                        m_strFolderName = ToText(row["FolderName"]),
                        m_strDatabase = ToText(row["DatabaseName"]),
                        m_strFolderID = ToText(row["FolderID"]),
                        m_iServerSid = row.IsNull("ServerSid") ? 0 : System.Convert.ToInt64(row["ServerSid"])
                    });
                }
                return listFolders;
            }
        }
    }
}
