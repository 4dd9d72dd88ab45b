// Stand-in for System.Data.SQLite's SQLiteDataReader, handing on to Microsoft.Data.Sqlite.
using System;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    /// <summary>
    /// Reads the rows of one command forward only. Dates get the connection's DateTimeKind.
    /// </summary>
    public class SQLiteDataReader : IDisposable
    {
        private readonly SqliteDataReader m_oReader;
        private readonly DateTimeKind m_eDateTimeKind;

        internal SQLiteDataReader(SqliteDataReader reader, DateTimeKind dateTimeKind)
        {
            m_oReader = reader;
            m_eDateTimeKind = dateTimeKind;
        }

        public object this[string name] => m_oReader[name];

        public bool Read()
        {
            return SQLiteException.Run(() => m_oReader.Read());
        }

        public int GetInt32(int ordinal)
        {
            return m_oReader.GetInt32(ordinal);
        }

        public long GetInt64(int ordinal)
        {
            return m_oReader.GetInt64(ordinal);
        }

        public string GetString(int ordinal)
        {
            return m_oReader.GetString(ordinal);
        }

        public bool IsDBNull(int ordinal)
        {
            return m_oReader.IsDBNull(ordinal);
        }

        public DateTime GetDateTime(int ordinal)
        {
            DateTime value = m_oReader.GetDateTime(ordinal);
            return m_eDateTimeKind == DateTimeKind.Unspecified ? value : DateTime.SpecifyKind(value, m_eDateTimeKind);
        }

        public void Close()
        {
            m_oReader.Close();
        }

        public void Dispose()
        {
            m_oReader.Dispose();
        }
    }
}
