// Stand-in for System.Data.SQLite's SQLiteParameter, handing on to Microsoft.Data.Sqlite.
using System;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    /// <summary>
    /// A named parameter; a null value is stored as NULL.
    /// </summary>
    public class SQLiteParameter : SqliteParameter
    {
        public override object Value
        {
            get { return base.Value; }
            set { base.Value = value ?? DBNull.Value; }
        }
    }
}
