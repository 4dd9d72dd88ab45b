// Stand-in for System.Data.SQLite's SQLiteDataAdapter, handing on to Microsoft.Data.Sqlite.
using System.Data.Common;

namespace System.Data.SQLite
{
    /// <summary>
    /// Fills a DataSet from the rows of a select command.
    /// </summary>
    public class SQLiteDataAdapter : DbDataAdapter
    {
        public SQLiteDataAdapter(SQLiteCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
