// Stand-in for System.Data.SQLite's SQLiteTransaction, handing on to Microsoft.Data.Sqlite.
using System;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    /// <summary>
    /// A transaction begun by SQLiteConnection.BeginTransaction; disposing it uncommitted rolls it
    /// back.
    /// </summary>
    public class SQLiteTransaction : IDisposable
    {
        private readonly SqliteTransaction m_oTransaction;

        internal SQLiteTransaction(SqliteTransaction transaction)
        {
            m_oTransaction = transaction;
        }

        public void Commit()
        {
            SQLiteException.Run(() => m_oTransaction.Commit());
        }

        public void Rollback()
        {
            SQLiteException.Run(() => m_oTransaction.Rollback());
        }

        public void Dispose()
        {
            m_oTransaction.Dispose();
        }
    }
}
