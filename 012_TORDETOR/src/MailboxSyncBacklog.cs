/*
 * Keeps a SQLite backlog of server documents that mailbox sync has yet to match, one row per
 * server, database and document id. Add stores a batch of profiles in one transaction, and Select
 * returns the oldest rows of one server and database, rebuilt as filed e-mails. UpdateRetryCount
 * raises the retry count of rows that failed again, and the two Remove overloads drop rows by key
 * or once their retry count reaches a limit. Each method that runs a command opens its connection
 * when closed, logs errors instead of throwing, and closes the connection before returning.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Newtonsoft.Json.Linq;

namespace TORDETOR
{
    /// <summary>
    /// Documents found on the server that still have to be matched with their messages in the
    /// mailbox, per work server and database. A row is keyed by server, database and document
    /// id; dates are written as UTC. The profile's sender list is kept as one "; "-separated
    /// text, its sent date also stands for the received date, and the recipients it does not
    /// carry are stored empty.
    /// </summary>
    public class MailboxSyncBacklog : DBTableBase, IWMailboxSyncBacklog
    {
        /// <summary>
        /// Select reads these columns by position (0 server, 1 database, 3 document id, 4 create
        /// date and so on), so reordering them changes what Select builds.
        /// </summary>
        readonly string SELECT_COLUMNS = @"WorkServerName, WorkDatabaseName, WorkFolderId, DocumentId, CreateDate, MessageId,
                                        Subject, SentDate, Sender, HasAttachments, FilingLocation, RetryCount";
        /// <summary>
        /// Server and database compare with NOCASE, so "Srv" matches "SRV"; the document id has no
        /// COLLATE clause. The delete and update commands share this clause with the key parameters
        /// SetKey fills.
        /// </summary>
        readonly string KEY_CLAUSE = "WorkServerName=@SERVERNAME COLLATE NOCASE AND WorkDatabaseName=@DATABASENAME COLLATE NOCASE AND DocumentId=@DOCUMENTID";

        /// <summary>
        /// Built on the first call to Remove(int) and reused by later calls.
        /// </summary>
        private SQLiteCommand m_oRemoveExpiredCmd;

        /// <summary>
        /// Callers construct through Create, which returns the interface type.
        /// </summary>
        protected MailboxSyncBacklog(Object connection)
            : base(connection)
        {
        }

        public static IWMailboxSyncBacklog Create(Object connection)
        {
            return new MailboxSyncBacklog(connection);
        }

        /// <summary>
        /// Adds every profile in one transaction; true only when each one was stored.
        /// </summary>
        public bool Add(string server, IWEmailProfile[] profiles)
        {
            Log.TraceEnter();
            bool bRet = false;
            try
            {
                // Opened only when closed, so a connection that is already open is used as it is.
                if (InsertCmd.Connection.State == ConnectionState.Closed)
                {
                    InsertCmd.Connection.Open();
                }
                // If any insert throws, leaving this block without Commit disposes the transaction
                // and rolls back every row inserted so far in this call.
                using (SQLiteTransaction tran = ((SQLiteConnection)InsertCmd.Connection).BeginTransaction())
                {
                    int nAdded = 0;
                    // One timestamp for the whole batch: every row of the call gets the same
                    // EntryTime and LastRetryTime.
                    DateTime dtNow = DateTime.UtcNow;
                    foreach (IWEmailProfile profile in profiles)
                    {
                        SetKey(InsertCmd, server, profile);
                        InsertCmd.Parameters["@WORKFOLDERID"].Value = profile.FolderID;
                        // A profile without a create date stores the default DateTime, converted
                        // to UTC.
                        InsertCmd.Parameters["@CREATEDATE"].Value = profile.CreateDate.GetValueOrDefault().ToUniversalTime();
                        InsertCmd.Parameters["@MESSAGEID"].Value = profile.MsgId;
                        InsertCmd.Parameters["@SUBJECT"].Value = profile.Subject;
                        InsertCmd.Parameters["@SENTDATE"].Value = profile.SentDate.ToUniversalTime();
                        // From values ["a@x", "b@y"] become "a@x; b@y"; a null list stores an
                        // empty string.
                        InsertCmd.Parameters["@SENDER"].Value = string.Join("; ", profile.From ?? new string[0]);
                        InsertCmd.Parameters["@HASATTACHMENTS"].Value = profile.HasAttachment;
                        InsertCmd.Parameters["@FILINGLOCATION"].Value = profile.FolderPath;
                        InsertCmd.Parameters["@NOW"].Value = dtNow;
                        // ExecuteNonQuery returns the rows inserted, so nAdded counts the profiles
                        // stored.
                        nAdded += InsertCmd.ExecuteNonQuery();
                    }
                    tran.Commit();
                    // For three profiles, three stored rows give true; an empty array commits
                    // nothing and also gives true, since 0 equals 0.
                    bRet = (nAdded == profiles.Length);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "failed to insert records: " + ex.Message);
            }
            // Runs after success or a logged failure alike.
            InsertCmd.Connection.Close();
            Log.TraceExit();
            return bRet;
        }

        /// <summary>
        /// The oldest entries of one server and database, at most nCount; an empty array on
        /// failure.
        /// </summary>
        public IWEmailProfile[] Select(string server, string database, int nCount)
        {
            Log.TraceEnter();
            List<IWEmailProfile> listProfiles = new List<IWEmailProfile>();
            try
            {
                if (SelectCmd.Connection.State == ConnectionState.Closed)
                {
                    SelectCmd.Connection.Open();
                }
                SelectCmd.Parameters["@SERVERNAME"].Value = server;
                SelectCmd.Parameters["@DATABASENAME"].Value = database;
                // SQLite treats a negative LIMIT as no bound, so an nCount of -1 returns every row
                // for the server and database.
                SelectCmd.Parameters["@LIMIT"].Value = nCount;

                using (var reader = SelectCmd.ExecuteReader())
                {
                    // has_attachment comes back as SQLite's integer form of the stored Boolean, so
                    // any nonzero value reads as true.
                    while (reader.Read())
                    {
                        // Columns are read by their position in SELECT_COLUMNS, into the filed
                        // e-mail the server gave, which mailbox sync also reads as a document.
                        listProfiles.Add(new WEmail(new JObject
                        {
                            ["database"] = reader.GetString(1),
                            ["id"] = reader.GetString(3),
                            ["create_date"] = reader.GetDateTime(4),
                            ["msg_id"] = reader.IsDBNull(5) ? null : reader.GetString(5),
                            ["subject"] = reader.IsDBNull(6) ? null : reader.GetString(6),
                            ["sent_date"] = reader.GetDateTime(7),
                            ["from"] = reader.GetString(8),
                            ["has_attachment"] = reader.GetInt64(9) != 0
                        }.ToString(), null) { ServerName = reader.GetString(0) });
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "failed to select records: " + ex.Message);
            }
            SelectCmd.Connection.Close();
            Log.TraceExit();
            return listProfiles.ToArray();
        }

        /// <summary>
        /// Deletes, for each profile, the row keyed by the given server, the profile's database and
        /// its document id.
        /// </summary>
        public void Remove(string server, IWEmailProfile[] profiles)
        {
            RunForEach(DeleteCmd, server, profiles, "failed to remove records: ");
        }

        /// <summary>
        /// Drops the entries that reached the given retry count.
        /// </summary>
        public void Remove(int nRetryCount)
        {
            Log.TraceEnter();
            if (m_oRemoveExpiredCmd == null)
            {
                m_oRemoveExpiredCmd = Connection.CreateCommand() as SQLiteCommand;
                // Rows are inserted with RetryCount 0 and UpdateRetryCount adds one per call, so
                // nRetryCount 3 drops rows retried three or more times, and 0 drops every row.
                m_oRemoveExpiredCmd.CommandText = "DELETE FROM MAILBOXSYNC_BACKLOG WHERE RetryCount >= @RETRYCOUNT";
                m_oRemoveExpiredCmd.Parameters.Add("@RETRYCOUNT", DbType.Int32);
                m_oRemoveExpiredCmd.Prepare();
            }
            try
            {
                if (m_oRemoveExpiredCmd.Connection.State == ConnectionState.Closed)
                {
                    m_oRemoveExpiredCmd.Connection.Open();
                }
                m_oRemoveExpiredCmd.Parameters["@RETRYCOUNT"].Value = nRetryCount;
                m_oRemoveExpiredCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "failed to remove records: " + ex.Message);
            }
            m_oRemoveExpiredCmd.Connection.Close();
            Log.TraceExit();
        }

        public void UpdateRetryCount(string server, IWEmailProfile[] profiles)
        {
            // Set once before the loop, so every profile in the call gets the same LastRetryTime.
            UpdateCmd.Parameters["@NOW"].Value = DateTime.UtcNow;
            RunForEach(UpdateCmd, server, profiles, "failed to update records: ");
        }

        /// <summary>
        /// Shared loop of Remove and UpdateRetryCount with no transaction: the first statement that
        /// throws is logged with sError and skips the remaining profiles, while statements already
        /// run stay applied.
        /// </summary>
        private void RunForEach(SQLiteCommand cmd, string server, IWEmailProfile[] profiles, string sError)
        {
            Log.TraceEnter();
            try
            {
                if (cmd.Connection.State == ConnectionState.Closed)
                {
                    cmd.Connection.Open();
                }
                foreach (IWEmailProfile profile in profiles)
                {
                    SetKey(cmd, server, profile);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, sError + ex.Message);
            }
            cmd.Connection.Close();
            Log.TraceExit();
        }

        /// <summary>
        /// The server comes from the caller, not the profile, so all rows touched in one call
        /// belong to one server.
        /// </summary>
        private static void SetKey(SQLiteCommand cmd, string server, IWEmailProfile profile)
        {
            cmd.Parameters["@SERVERNAME"].Value = server;
            cmd.Parameters["@DATABASENAME"].Value = profile.Database;
            cmd.Parameters["@DOCUMENTID"].Value = profile.ID;
        }

        /// <summary>
        /// Adds the three key parameters, each sized 256, that SetKey fills; each builder adds its
        /// own further parameters and calls Prepare.
        /// </summary>
        private SQLiteCommand CreateKeyedCmd(string sCommandText)
        {
            SQLiteCommand cmd = Connection.CreateCommand() as SQLiteCommand;
            cmd.CommandText = sCommandText;
            cmd.Parameters.Add("@SERVERNAME", DbType.String, 256);
            cmd.Parameters.Add("@DATABASENAME", DbType.String, 256);
            cmd.Parameters.Add("@DOCUMENTID", DbType.String, 256);
            return cmd;
        }

        #region OVERRIDDEN

        protected override SQLiteCommand CreateInsertCmd()
        {
            // @SENTDATE fills both SentDate and ReceivedDate, EmailTo is stored empty, and
            // RetryCount starts at 0, the value Remove(int) compares against.
            SQLiteCommand cmd = CreateKeyedCmd(@"INSERT INTO MAILBOXSYNC_BACKLOG (WorkServerName, WorkDatabaseName, WorkFolderId, DocumentId,
                CreateDate, MessageId, Subject, SentDate, ReceivedDate, Sender, EmailTo, HasAttachments, FilingLocation, RetryCount, EntryTime, LastRetryTime)
                VALUES (@SERVERNAME, @DATABASENAME, @WORKFOLDERID, @DOCUMENTID, @CREATEDATE, @MESSAGEID, @SUBJECT, @SENTDATE, @SENTDATE,
                @SENDER, '', @HASATTACHMENTS, @FILINGLOCATION, 0, @NOW, @NOW)");
            cmd.Parameters.Add("@WORKFOLDERID", DbType.String, 256);
            cmd.Parameters.Add("@CREATEDATE", DbType.DateTime);
            cmd.Parameters.Add("@MESSAGEID", DbType.String, 1024);
            cmd.Parameters.Add("@SUBJECT", DbType.String, 1024);
            cmd.Parameters.Add("@SENTDATE", DbType.DateTime);
            cmd.Parameters.Add("@SENDER", DbType.String, 256);
            cmd.Parameters.Add("@HASATTACHMENTS", DbType.Boolean);
            cmd.Parameters.Add("@FILINGLOCATION", DbType.String, 1024);
            cmd.Parameters.Add("@NOW", DbType.DateTime);
            cmd.Prepare();

            return cmd;
        }

        protected override SQLiteCommand CreateDeleteCmd()
        {
            SQLiteCommand cmd = CreateKeyedCmd("DELETE FROM MAILBOXSYNC_BACKLOG WHERE " + KEY_CLAUSE);
            cmd.Prepare();

            return cmd;
        }

        protected override SQLiteCommand CreateSelectCmd()
        {
            SQLiteCommand cmd = Connection.CreateCommand() as SQLiteCommand;
            // Oldest EntryTime first; rows from one Add call share an EntryTime, so SID breaks the
            // tie.
            cmd.CommandText = "SELECT " + SELECT_COLUMNS + " FROM MAILBOXSYNC_BACKLOG WHERE WorkServerName=@SERVERNAME COLLATE NOCASE AND WorkDatabaseName=@DATABASENAME COLLATE NOCASE ORDER BY EntryTime, SID LIMIT @LIMIT";
            cmd.Parameters.Add("@SERVERNAME", DbType.String, 256);
            cmd.Parameters.Add("@DATABASENAME", DbType.String, 256);
            cmd.Parameters.Add("@LIMIT", DbType.Int32);
            cmd.Prepare();

            return cmd;
        }

        protected override SQLiteCommand CreateUpdateCmd()
        {
            // Each matching row's RetryCount goes up by one, say from 2 to 3, and LastRetryTime
            // takes the time UpdateRetryCount set.
            SQLiteCommand cmd = CreateKeyedCmd("UPDATE MAILBOXSYNC_BACKLOG SET RetryCount = RetryCount + 1, LastRetryTime=@NOW WHERE " + KEY_CLAUSE);
            cmd.Parameters.Add("@NOW", DbType.DateTime);
            cmd.Prepare();

            return cmd;
        }

        protected override SQLiteCommand CreateCountCmd()
        {
            SQLiteCommand cmd = Connection.CreateCommand() as SQLiteCommand;
            // Counts rows over all servers and databases, with no key filter.
            cmd.CommandText = "SELECT COUNT(*) FROM MAILBOXSYNC_BACKLOG";
            cmd.Prepare();

            return cmd;
        }

        #endregion
    }
}
