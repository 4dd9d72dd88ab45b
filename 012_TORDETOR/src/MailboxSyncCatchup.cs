/*
 * Stores and reads catch-up date ranges for a given work server and database in the SQLite table
 * MAILBOXSYNC_CATCHUP. The four Create*Cmd overrides build prepared commands, and Add, Remove,
 * Select and Update fill in the parameters those commands declare. Each public method opens the
 * command's connection if it is closed, runs the command, and closes the connection even after a
 * failure. Failures are published to the log and reported through the return value, never thrown.
 * Dates are converted to UTC on write and marked as UTC on read, so callers get back the instant
 * they stored.
 */
using TORVARO.Common;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Data;
using System.Data.SQLite;

namespace TORDETOR
{
    public class MailboxSyncCatchup : DBTableBase, IWMailboxSyncCatchUp
    {
        /// <summary>
        /// Parameter placeholders for the insert, paired by position with INSERTCMD_COLUMN, so the
        /// two lists must stay in the same order and have the same length.
        /// </summary>
        readonly string PARAM_NAMES = @"@SERVERNAME, 
                                        @DATABASENAME, 
                                        @CREATEDATEFROM,
                                        @CREATEDATETO
                                        ";
        readonly string INSERTCMD_COLUMN = @"WorkServerName, 
                                WorkDatabaseName, 
                                CreateDateFrom,
                                CreateDateTo
                                ";

        #region PROTECTED:

        /// <summary>
        /// The constructor is protected, so instances come from Create and are handed out as the
        /// IWMailboxSyncCatchUp interface.
        /// </summary>
        protected MailboxSyncCatchup(Object connection)
            : base(connection)
        {
        }

        #endregion



        #region PUBLIC:

        public static IWMailboxSyncCatchUp Create(Object connection)
        {
            return new MailboxSyncCatchup(connection);
        }

        /// <summary>
        /// Add a record
        /// </summary>


        public Boolean Add(String server, String database, DateTime createDateFrom, DateTime createDateTo)
        {
            Log.TraceEnter();
            Boolean bRet = true;
            try
            {
                // The connection is opened only when it is closed, but the close after the try
                // block runs either way, so each call leaves the connection closed.
                if (InsertCmd.Connection.State == System.Data.ConnectionState.Closed)
                {
                    InsertCmd.Connection.Open();
                }

                InsertCmd.Parameters["@SERVERNAME"].Value = server;
                InsertCmd.Parameters["@DATABASENAME"].Value = database;
                // ToUniversalTime treats a Local or Unspecified value as local time, so 10:00
                // local at UTC+2 is stored as 08:00.
                InsertCmd.Parameters["@CREATEDATEFROM"].Value = createDateFrom.ToUniversalTime();
                InsertCmd.Parameters["@CREATEDATETO"].Value = createDateTo.ToUniversalTime();

                // The statement is INSERT OR IGNORE, so a row skipped on a constraint conflict
                // affects 0 rows and Add returns false with no exception.
                bRet = (InsertCmd.ExecuteNonQuery() == 1);
            }
            catch (Exception ex)
            {
                bRet = false;
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "failed to insert record: " + ex.Message);
            }
            InsertCmd.Connection.Close();
            Log.TraceExit();
            return bRet;
        }

        /// <summary>
        /// Remove a record
        /// </summary>
        public void Remove(int sid)
        {
            Log.TraceEnter();
            try
            {
                if (DeleteCmd.Connection.State == System.Data.ConnectionState.Closed)
                {
                    DeleteCmd.Connection.Open();
                }

                // The SID parameter is declared as Int64; the int value is bound to it as is.
                DeleteCmd.Parameters["@SID"].Value = sid;

                DeleteCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "failed to remove record: " + ex.Message);
            }
            DeleteCmd.Connection.Close();
            Log.TraceExit();
        }

        /// <summary>
        /// Select last inserted record from MAILBOXSYNC_CATCHUP table
        /// </summary>
        public System.Tuple<int, DateTime, DateTime> Select(string server, string database)
        {
            Log.TraceEnter();
            System.Tuple<int, DateTime, DateTime> tuple = null;
            try
            {
                if (SelectCmd.Connection.State == System.Data.ConnectionState.Closed)
                {
                    SelectCmd.Connection.Open();
                }

                SelectCmd.Parameters["@SERVERNAME"].Value = server;
                SelectCmd.Parameters["@DATABASENAME"].Value = database;

                // The command selects at most one row with LIMIT 1, so the loop body runs at most
                // once, and the tuple stays null when nothing matches.
                using (var reader = SelectCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The reads use fixed positions 0, 3 and 4 of SELECT *, so they depend on
                        // the table's column order rather than on column names.
                        int sid = (int)reader.GetInt32(0);
                        DateTime dateFrom = reader.GetDateTime(3);
                        DateTime dateTo = reader.GetDateTime(4);

                        // SpecifyKind labels the stored values as UTC without shifting them,
                        // matching the UTC conversion applied by Add and Update.
                        tuple = new System.Tuple<int, DateTime, DateTime>(sid, DateTime.SpecifyKind(dateFrom, DateTimeKind.Utc), DateTime.SpecifyKind(dateTo, DateTimeKind.Utc));
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "failed to select record: " + ex.Message);
            }
            SelectCmd.Connection.Close();
            Log.TraceExit();
            return tuple;
        }

        /// <summary>
        /// update a record
        /// </summary>
        public Boolean Update(int sid, DateTime from, DateTime to)
        {

            Log.TraceEnter();
            Boolean bRet = false;
            try
            {
                if (UpdateCmd.Connection.State == System.Data.ConnectionState.Closed)
                {
                    UpdateCmd.Connection.Open();
                }
                UpdateCmd.Parameters["@SID"].Value = sid;
                UpdateCmd.Parameters["@CREATEDATEFROM"].Value = from.ToUniversalTime();
                UpdateCmd.Parameters["@CREATEDATETO"].Value = to.ToUniversalTime();
                UpdateCmd.ExecuteNonQuery();
                // The result is true once the statement runs without an exception, even if no row
                // has that SID.
                bRet = true;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "failed to update record: " + ex.Message);
            }
            UpdateCmd.Connection.Close();
            Log.TraceExit();
            return bRet;
        }

        #endregion

        #region OVERRIDDEN

        /// <summary>
        /// Create the Delete command
        /// </summary>
        protected override SQLiteCommand CreateDeleteCmd()
        {
            SQLiteCommand cmd = Connection.CreateCommand() as SQLiteCommand;
            cmd.CommandText = "DELETE FROM MAILBOXSYNC_CATCHUP WHERE SID = @SID";
            cmd.Parameters.Add("@SID", DbType.Int64);
            cmd.Prepare();

            return cmd;
        }

        /// <summary>
        /// Create the Insert command
        /// </summary>
        protected override SQLiteCommand CreateInsertCmd()
        {
            SQLiteCommand cmd = Connection.CreateCommand() as SQLiteCommand;
            // The two constant lists are joined into "INSERT OR IGNORE INTO MAILBOXSYNC_CATCHUP
            // (columns)VALUES (params)".
            cmd.CommandText = "INSERT OR IGNORE INTO MAILBOXSYNC_CATCHUP (" + INSERTCMD_COLUMN + ")" + "VALUES (" + PARAM_NAMES + ")";
            cmd.Parameters.Add("@SERVERNAME", DbType.String, 256);
            cmd.Parameters.Add("@DATABASENAME", DbType.String, 256);
            cmd.Parameters.Add("@CREATEDATEFROM", DbType.DateTime);
            cmd.Parameters.Add("@CREATEDATETO", DbType.DateTime);
            cmd.Prepare();

            return cmd;
        }

        /// <summary>
        /// Create the Select command
        /// </summary>
        protected override SQLiteCommand CreateSelectCmd()
        {
            // COLLATE NOCASE matches ASCII letters without regard to case, so "SERVER1" finds a
            // row stored as "server1".
            string whereClause = "WorkServerName=@SERVERNAME COLLATE NOCASE AND WorkDatabaseName=@DATABASENAME COLLATE NOCASE";
            SQLiteCommand cmd = Connection.CreateCommand() as SQLiteCommand;
            // Rows are ranked by start date, so Select returns the range with the latest
            // CreateDateFrom for that server and database.
            cmd.CommandText = "SELECT * FROM MAILBOXSYNC_CATCHUP WHERE " + whereClause + " ORDER BY CreateDateFrom DESC LIMIT 1";
            cmd.Parameters.Add("@SERVERNAME", DbType.String, 256);
            cmd.Parameters.Add("@DATABASENAME", DbType.String, 256);
            cmd.Prepare();

            return cmd;
        }

        /// <summary>
        /// Create the Update command
        /// </summary>
        protected override SQLiteCommand CreateUpdateCmd()
        {
            SQLiteCommand cmd = Connection.CreateCommand() as SQLiteCommand;
            cmd.CommandText = "UPDATE MAILBOXSYNC_CATCHUP SET CreateDateFrom=@CREATEDATEFROM, CreateDateTo=@CREATEDATETO WHERE SID=@SID";
            cmd.Parameters.Add("@SID", DbType.Int64);
            cmd.Parameters.Add("@CREATEDATEFROM", DbType.DateTime);
            cmd.Parameters.Add("@CREATEDATETO", DbType.DateTime);
            cmd.Prepare();

            return cmd;
        }


        /// <summary>
        /// Create the count command
        /// </summary>
        protected override SQLiteCommand CreateCountCmd()
        {
            SQLiteCommand cmd = Connection.CreateCommand() as SQLiteCommand;
            cmd.CommandText = "SELECT COUNT(*) FROM MAILBOXSYNC_CATCHUP";
            cmd.Prepare();

            return cmd;
        }
        #endregion
    }
}
