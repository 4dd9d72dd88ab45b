// Stand-in for System.Data.SQLite's SQLiteConnection, handing on to Microsoft.Data.Sqlite.
// Passwords: the served e_sqlite3 library cannot encrypt, so Password= and SetPassword are accepted and ignored; files are written unencrypted.
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    /// <summary>
    /// A connection to one database file. Translates the System.Data.SQLite connection-string
    /// keywords that Microsoft.Data.Sqlite does not take, and keeps the open transaction so that
    /// commands join it by themselves.
    /// </summary>
    public class SQLiteConnection : SqliteConnection
    {
        private SqliteTransaction m_oTransaction;

        static SQLiteConnection()
        {
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
        }

        public SQLiteConnection(string connectionString)
        {
            ConnectionString = Translate(connectionString);
        }

        public SQLiteConnection(string connectionString, bool parseViaFramework) : this(connectionString)
        {
        }

        /// <summary>
        /// The kind given to DateTime values read back (keyword DateTimeKind).
        /// </summary>
        internal DateTimeKind DateTimeKind { get; private set; } = DateTimeKind.Unspecified;

        /// <summary>
        /// The transaction begun last, while it is neither committed nor rolled back.
        /// </summary>
        internal SqliteTransaction ActiveTransaction => m_oTransaction?.Connection != null ? m_oTransaction : null;

        /// <summary>
        /// Ignored: see the top of this file.
        /// </summary>
        public void SetPassword(string password)
        {
        }

        public override void Open()
        {
            SQLiteException.Run(() => base.Open());
        }

        public new SQLiteCommand CreateCommand()
        {
            return new SQLiteCommand(null, this);
        }

        public new SQLiteTransaction BeginTransaction()
        {
            m_oTransaction = SQLiteException.Run(() => base.BeginTransaction());
            return new SQLiteTransaction(m_oTransaction);
        }

        private string Translate(string connectionString)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var target = new SqliteConnectionStringBuilder();
            foreach (string sKey in source.Keys)
            {
                string sValue = Convert.ToString(source[sKey]);
                switch (sKey.Replace(" ", "").ToLowerInvariant())
                {
                    case "password":
                        break;
                    case "datetimekind":
                        DateTimeKind = (DateTimeKind)Enum.Parse(typeof(DateTimeKind), sValue, true);
                        break;
                    case "mode":
                        // SQLite's URI value "ro" opens read-only; the file is then never created.
                        target.Mode = sValue == "ro" ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate;
                        break;
                    default:
                        // Version, Journal Mode, FailIfMissing and other keywords that
                        // Microsoft.Data.Sqlite does not know are dropped.
                        if (target.ContainsKey(sKey))
                        {
                            target[sKey] = sValue;
                        }
                        break;
                }
            }
            return target.ConnectionString;
        }
    }
}
