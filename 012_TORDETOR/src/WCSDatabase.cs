/*
 * Opens or creates the encrypted WCS SQLite database once, then serves a query agent bound to its
 * connection. On first run, Initialize creates the database with a random password and its tables.
 * Otherwise it backs up the existing file and opens it with the password from the credential
 * store, falling back to the file store. Either way it writes the password it used back to both
 * stores. Failed attempts are counted in a static counter shared by every instance, and after
 * three failures Initialize stops trying. Agent starts initialization when needed, and Dispose
 * releases the agent before the connection.
 */
using TORVARO.Common;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Data.SQLite;
using System.Threading;

namespace TORDETOR
{
    public class WCSDatabase : Database
    {
        private WCSQueryAgent m_oQueryAgent;
        private readonly object m_oInitLock = new object();

        private static int _failCount = 0;
        private const int MAX_FAIL_COUNT = 3;
        private const string WCS_DB_NAME = "imanWCSDB.DB";

        /// <summary>
        /// Initialize database
        /// </summary>
        public override bool Initialize()
        {
            try
            {
                lock (m_oInitLock)
                if (!m_bInitialized && Volatile.Read(ref _failCount) < MAX_FAIL_COUNT) // Initialize once
                {
                    MigrationHelper.MigrateDatabaseIfNeeded(DatabaseType.WCS, true);

                    IPasswordManager credMgr = CredentialPasswordManager.CreateInstance(this);
                    IPasswordManager fileMgr = FilePasswordManager.CreateInstance(this);

                    string sPassword = String.Empty;
                    string dbPath = DBFilePath;

                    // A missing file is the first-run case; the password is generated here and
                    // never read from either store.
                    if (!VelveMexFile.Exists(dbPath))
                    {
                        Log.Debug($@"Creating new WCS database: {dbPath}");
                        sPassword = PasswordProtection.CryptoPassword.CreateRandomPassword(Constants.MAX_PASSWORD_LENGTH);
                        m_oConnection = CreateNewDatabase(sPassword);
                        if (!SchemaManager.CreateWCSDbTables(m_oConnection))
                        {
                            Log.Warn($@"Failed to create WCS database tables. {dbPath}");
                        }
                        CreateLockFile(dbPath);
                    }
                    else
                    {
                        Log.Debug($@"Backing up WCS database: {dbPath}");
                        // The backup is taken before the database is opened or its schema
                        // upgraded, and a failed backup only logs a warning.
                        if (!BackupManager.CreateBackUp(DBFilePath))
                        {
                            Log.Warn($@"Failed to backup WCS database. {dbPath}");
                        }

                        Log.Debug($@"Opening existing WCS database: {dbPath}");
                        sPassword = credMgr.Password;
                        // An empty credential-store password, or one that fails to open the
                        // database, leaves m_oConnection null so the file-store password is tried
                        // next.
                        try
                        {
                            if (!string.IsNullOrEmpty(sPassword))
                            {
                                m_oConnection = OpenDatabase(sPassword);
                            }
                            else
                            {
                                Log.Warn("Credential Manager password is empty.");
                            }
                        }
                        catch
                        {
                            Log.Warn("Credential Manager password is incorrect");
                            m_oConnection = null;
                        }
 
                        if (m_oConnection == null)
                        {
                            sPassword = fileMgr.Password;
                            // There is no further fallback; an exception here reaches the outer
                            // catch, which counts a failure.
                            m_oConnection = OpenDatabase(sPassword);
                        }

                        if (!SchemaManager.UpgradeSchemaWCSDB(m_oConnection))
                        {
                            Log.Warn("The WCS database schema was not upgraded.");
                        }
                    }

                    // Storing the password that worked in both places keeps the two stores in
                    // agreement for the next start.
                    credMgr.StorePassword(sPassword);
                    fileMgr.StorePassword(sPassword);

                    m_bInitialized = true;
                }
            }
            catch (Exception ex)
            {
                // Interlocked.Increment returns the new count, so the log reports 1, 2 and then 3
                // attempts.
                var i = Interlocked.Increment(ref _failCount);
                WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Format("failed to initialize WCS database {0} times", i));
            }
            return m_bInitialized;
        }

        protected override string DBDir
        {
            get
            {
                // A custom path preference takes priority over the default WCS folder, and each
                // read of this property creates the folder if it is missing.
                var dbPath = Preferences.CustomWCSDBPath;
                if (string.IsNullOrEmpty(dbPath))
                {
                    dbPath = System.IO.Path.Combine(SysWorkFolder.Root, "WCS");
                }
                if (!System.IO.Directory.Exists(dbPath))
                {
                    System.IO.Directory.CreateDirectory(dbPath);
                }
                return dbPath;
            }
        }

        private WCSQueryAgent GetQueryAgent()
        {
            // The method returns null until the database is initialized. After that, it creates
            // one agent on the connection and reuses it.
            if (!Initialized)
            {
                return null;
            }
            if (m_oQueryAgent == null)
            {
                m_oQueryAgent = WCSQueryAgent.GetInstance(m_oConnection);
            }

            return m_oQueryAgent;
        }

        #region OVERRIDDEN

        /// <summary>
        /// Get the query agent
        /// </summary>
        public override WQueryAgentBase Agent
        {
            get
            {
                // Reading Agent starts initialization on first access, so callers do not need to
                // call Initialize first; the result is null if that fails.
                if (!m_bInitialized)
                {
                    m_bInitialized = Initialize();
                }
                return GetQueryAgent();
            }
        }



        // Protected implementation of Dispose pattern.
        protected override void Dispose(bool bDispose)
        {
            if (bDispose && !bDisposed)
            {
                // Dispose managed and native objects here..
                try
                {
                    // The agent is disposed before the connection it wraps, and errors from either
                    // are ignored.
                    m_oQueryAgent?.Dispose();
                    m_oConnection?.Dispose();
                }
                catch
                {
                }
            }
            base.Dispose(bDispose);

            bDisposed = true;
        }

        protected override string DBFileName { get; } = WCS_DB_NAME;
        public override DatabaseType DbType { get; } = DatabaseType.WCS;
        #endregion
    }

}
