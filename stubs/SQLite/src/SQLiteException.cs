// Stand-in for System.Data.SQLite's SQLiteException, carrying Microsoft.Data.Sqlite's error.
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    /// <summary>
    /// An error reported by SQLite; InnerException holds the SqliteException with its error code.
    /// </summary>
    public class SQLiteException : DbException
    {
        public SQLiteException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Runs an action of Microsoft.Data.Sqlite, reporting its errors as SQLiteException.
        /// </summary>
        internal static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException ex)
            {
                throw new SQLiteException(ex.Message, ex);
            }
        }

        internal static void Run(Action action)
        {
            Run(() => { action(); return 0; });
        }
    }
}
