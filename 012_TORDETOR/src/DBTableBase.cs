using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using System.Data.SQLite;

namespace TORDETOR
{
    /// <summary>
    /// Base of the tables that keep their own prepared commands: each command is made by the
    /// derived class the first time it is used and then reused with new parameter values.
    /// </summary>
    public abstract class DBTableBase
    {
        private SQLiteCommand m_oInsertCmd;
        private SQLiteCommand m_oDeleteCmd;
        private SQLiteCommand m_oSelectCmd;
        private SQLiteCommand m_oUpdateCmd;
        private SQLiteCommand m_oCountCmd;

        /// <summary>
        /// The connection is the IConnection the query agent's handler holds.
        /// </summary>
        protected DBTableBase(Object connection)
        {
            Connection = connection as IConnection;
        }

        protected IConnection Connection { get; }

        protected SQLiteCommand InsertCmd => m_oInsertCmd ?? (m_oInsertCmd = CreateInsertCmd());

        protected SQLiteCommand DeleteCmd => m_oDeleteCmd ?? (m_oDeleteCmd = CreateDeleteCmd());

        protected SQLiteCommand SelectCmd => m_oSelectCmd ?? (m_oSelectCmd = CreateSelectCmd());

        protected SQLiteCommand UpdateCmd => m_oUpdateCmd ?? (m_oUpdateCmd = CreateUpdateCmd());

        protected SQLiteCommand CountCmd => m_oCountCmd ?? (m_oCountCmd = CreateCountCmd());

        protected abstract SQLiteCommand CreateInsertCmd();

        protected abstract SQLiteCommand CreateDeleteCmd();

        protected abstract SQLiteCommand CreateSelectCmd();

        protected abstract SQLiteCommand CreateUpdateCmd();

        protected abstract SQLiteCommand CreateCountCmd();

        /// <summary>
        /// The number of rows, or -1 when the count fails.
        /// </summary>
        public int Count
        {
            get
            {
                int nCount = -1;
                try
                {
                    if (CountCmd.Connection.State == System.Data.ConnectionState.Closed)
                    {
                        CountCmd.Connection.Open();
                    }
                    nCount = Convert.ToInt32(CountCmd.ExecuteScalar());
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, "failed to count records: " + ex.Message);
                }
                CountCmd.Connection.Close();
                return nCount;
            }
        }
    }
}
