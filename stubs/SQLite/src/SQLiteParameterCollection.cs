// Stand-in for System.Data.SQLite's SQLiteParameterCollection, handing on to Microsoft.Data.Sqlite.
using System.Collections;
using System.Data;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    /// <summary>
    /// The parameters of one SQLiteCommand, held in the command's own collection.
    /// </summary>
    public class SQLiteParameterCollection : IEnumerable
    {
        private readonly SqliteParameterCollection m_oParameters;

        internal SQLiteParameterCollection(SqliteParameterCollection parameters)
        {
            m_oParameters = parameters;
        }

        public int Count => m_oParameters.Count;

        public SQLiteParameter this[string parameterName] => (SQLiteParameter)m_oParameters[parameterName];

        public SQLiteParameter Add(SQLiteParameter parameter)
        {
            m_oParameters.Add(parameter);
            return parameter;
        }

        public SQLiteParameter Add(string parameterName, DbType dbType)
        {
            return Add(new SQLiteParameter { ParameterName = parameterName, DbType = dbType });
        }

        /// <summary>
        /// SQLite keeps values whole whatever size is declared, so the size is not handed on (it
        /// would cut strings).
        /// </summary>
        public SQLiteParameter Add(string parameterName, DbType dbType, int size)
        {
            return Add(parameterName, dbType);
        }

        public void Clear()
        {
            m_oParameters.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return m_oParameters.GetEnumerator();
        }
    }
}
