/*
 * Base class for an SQLite database file at DBDir/DBFileName. Subclasses supply the location, the
 * type and Initialize, and call OpenDatabase to get an open connection whose password has been
 * checked; CreateNewDatabase makes the same call. The connection is read-only when bIsReadOnly was
 * set beforehand. CreateLockFile places a hidden marker file beside the database, and Dispose
 * releases the connection held in m_oConnection.
 */
using weldaVo.Utilities;
using TORVARO.Common;
using System;
using System.Data.SQLite;
using System.IO;

namespace TORDETOR
{
    public abstract class Database : IDisposable
    {
        protected bool m_bInitialized = false;
        protected SQLiteConnection m_oConnection = null;
        protected bool bDisposed = false;
        protected bool bIsReadOnly = false;

        public abstract bool Initialize();

        public abstract DatabaseType DbType { get; }

        public virtual WQueryAgentBase Agent { get; }

        protected abstract string DBDir { get; }

        protected abstract string DBFileName { get; }

        public string DBFilePath => Path.Combine(DBDir, DBFileName);

        protected SQLiteConnection CreateNewDatabase(string password)
        {
            return OpenDatabase(password);
        }

        protected SQLiteConnection OpenDatabase(string password)
        {
            try
            {
                // The connection string is built at this point, so bIsReadOnly must already be set
                // when this method runs.
                var connection = new SQLiteConnection("Data Source=" + DBFilePath + "; Version = 3; DateTimeKind = Utc; Password = " + password + (bIsReadOnly ? "; mode=ro" : ""), true);
                connection.SetPassword(password);
                connection.Open();

                // Opening alone does not read the file; reading schema_version forces a read, so a
                // wrong password fails here, inside the try, rather than on a later query.
                using (var command = new SQLiteCommand("PRAGMA schema_version;", connection))
                {
                    command.ExecuteScalar();
                }

                return connection;
            }
            catch (SQLiteException dbException)
            {
                throw new InvalidOperationException($"Failed to open database. The password may be incorrect.", dbException);
            }
        }

        protected static void CreateLockFile(string sDBFilePath)
        {
            // A database path ending in app.db gives app.lock in the same folder; an existing lock
            // file is left untouched, contents included.
            var sLockFile = Path.ChangeExtension(sDBFilePath, "lock");

            if (!File.Exists(sLockFile))
            {
                using (var sw = new StreamWriter(sLockFile))
                {
                    sw.Write("version=3.0");
                }

                File.SetAttributes(sLockFile, FileAttributes.Hidden);
            }
        }

        public bool Initialized => m_bInitialized;

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bDispose)
        {
            if (bDispose && !bDisposed)
            {
                try
                {
                    m_oConnection?.Dispose();
                }
                catch { }
            }
        }

        #endregion IDisposable
    }
}
