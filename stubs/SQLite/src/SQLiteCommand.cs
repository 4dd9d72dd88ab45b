// Stand-in for System.Data.SQLite's SQLiteCommand, handing on to Microsoft.Data.Sqlite.
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    /// <summary>
    /// A command on a SQLiteConnection. It joins the connection's open transaction when it runs,
    /// and reports SQLite errors as SQLiteException.
    /// </summary>
    public class SQLiteCommand : SqliteCommand
    {
        private readonly SQLiteParameterCollection m_oParameters;

        public SQLiteCommand(string commandText, SQLiteConnection connection) : base(commandText, connection)
        {
            m_oParameters = new SQLiteParameterCollection(base.Parameters);
        }

        public new SQLiteParameterCollection Parameters => m_oParameters;

        /// <summary>
        /// Nothing to do ahead: the statements are compiled on the first run and kept for the
        /// next runs, and their errors are reported there.
        /// </summary>
        public override void Prepare()
        {
        }

        public new SQLiteDataReader ExecuteReader()
        {
            return new SQLiteDataReader(ExecuteReader(CommandBehavior.Default), ((SQLiteConnection)Connection).DateTimeKind);
        }

        public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            JoinTransaction();
            return SQLiteException.Run(() => base.ExecuteReader(behavior));
        }

        public override int ExecuteNonQuery()
        {
            JoinTransaction();
            return SQLiteException.Run(() => base.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            JoinTransaction();
            return SQLiteException.Run(() => base.ExecuteScalar());
        }

        private void JoinTransaction()
        {
            Transaction = (Connection as SQLiteConnection)?.ActiveTransaction;
        }
    }
}
