/*
 * Opens the local password-protected suggestion database, creating it and its tables first if the
 * file does not exist, and hands out a query agent over the resulting connection. Initialize runs
 * under a lock and tries the credential-store password, then the file-held password. It writes the
 * password it used back to both holders. Failures across all instances add to a static counter
 * that stops further attempts after three. Reading Agent triggers Initialize on demand, and
 * Dispose releases the agent before the connection.
 */
using TORVARO.Common;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Threading;

namespace TORDETOR
{
    public class SuggestionDatabase : Database
    {
        private WQueryAgent m_oQueryAgent;
        /// <summary>
        /// This field is static, so failures from any instance add up. Once it reaches
        /// MAX_FAIL_COUNT, Initialize skips all work and returns the current state.
        /// </summary>
        private static int _failCount = 0;
        private const int MAX_FAIL_COUNT = 3;
        private const string SUGGESTION_DB_NAME = "torvaRoDB3.DB";
        /// <summary>
        /// This lock is per instance, so it only serializes initialization of one object. The
        /// shared fail counter is accessed with Volatile and Interlocked instead.
        /// </summary>
        private readonly object InstanceLock = new object();

        protected override String DBFileName { get; } = SUGGESTION_DB_NAME;

        public SuggestionDatabase()
        {
        }

        public SuggestionDatabase(Boolean isReadOnly): this()
        {
            this.bIsReadOnly = isReadOnly;
        }

        /// <summary>
        /// initialize the database (LOCAL)
        /// </summary>
        public override Boolean Initialize()
        {
            //try to open the DB and create it if it doesn't exist
            try
            {
                lock (InstanceLock)
                {
                    if (m_bInitialized == false
                        && Volatile.Read(ref _failCount) < MAX_FAIL_COUNT)
                    {
                        MigrationHelper.MigrateDatabaseIfNeeded(DatabaseType.Suggestion, useSharedCondition:true);
                        IPasswordManager oCredentialPasswordManager = CredentialPasswordManager.CreateInstance(this);
                        IPasswordManager oFilePasswordManager = FilePasswordManager.CreateInstance(this);

                        string sPassword = String.Empty;
                        string sDatabasePath = DBFilePath;
                        //Check to see if the DB file exists or not
                        if (VelveMexFile.Exists(sDatabasePath) == false)
                        {
                            //start a new database
                            Log.Debug("Creating new suggestion database: " + sDatabasePath);

                            // A new database gets a random password. The code at the end of this
                            // block stores it in both password holders so that later opens can
                            // find it.
                            sPassword = PasswordProtection.CryptoPassword.CreateRandomPassword(Constants.MAX_PASSWORD_LENGTH);
                            m_oConnection = base.CreateNewDatabase(sPassword);

                            //create the tables
                            if (SchemaManager.CreateSuggestionDbTables(m_oConnection) == false)
                                Log.Warn("Failed to create suggestion database tables. " + sDatabasePath);

                            CreateLockFile(sDatabasePath);
                        }
                        else
                        {
                            //backup the DB
                            Log.Debug("Backing up suggestion database: " + sDatabasePath);
                            // A failed backup only logs a warning, and opening continues.
                            if (BackupManager.CreateBackUp(DBFilePath) == false)
                                Log.Warn("Failed to backup suggestion database. " + sDatabasePath);
                            //open the DB
                            Log.Debug("Opening existing suggestion database: " + sDatabasePath);

                            sPassword = oCredentialPasswordManager.Password;
                            try
                            {

                                // An empty credential password skips this attempt and leaves the
                                // connection unassigned. The file-held password is then tried if
                                // no connection is held.
                                if (String.IsNullOrEmpty(sPassword) == false)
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
                            
                            // if oCredentialPasswordManager failed. Try again with oFilePasswordManager
                            if (m_oConnection == null)
                            {
                                // If OpenDatabase throws here as well, the outer catch records a
                                // failure and m_bInitialized stays false.
                                sPassword = oFilePasswordManager.Password;
                                
                                //open DB
                                m_oConnection = OpenDatabase(sPassword);
                            }

                            //check if the DB need to be upgraded
                            if (SchemaManager.UpgradeSchemaSuggestionDb(m_oConnection) == false)
                                Log.Warn("The suggestion database schema was not upgraded.");

                        }

                        //save the password to the holding locations
                        oCredentialPasswordManager.StorePassword(sPassword);
                        // Both holders are rewritten with the password that worked. After a
                        // fallback to the file password, the credential store therefore receives
                        // it too.
                        oFilePasswordManager.StorePassword(sPassword);

                        m_bInitialized = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Interlocked keeps the count correct when several instances fail at once. The
                // logged number is the new total after this failure.
                int iFailCount = Interlocked.Increment(ref _failCount);
                
                WProdCloudLog.PublishException(ExceptionType.Critical, ex
                    , $"failed to initialize suggestion database {iFailCount} times");
            }
            return m_bInitialized;
        }

        protected override string DBDir
        {
            get
            {
                // When no custom path is set, this falls back to a SuggestionDb folder under the
                // work root. The folder is created on each read if it is missing.
                string sPath = Preferences.CustomSuggestionDBPath;
                if (string.IsNullOrEmpty(sPath))
                {
                    sPath = System.IO.Path.Combine(weldaVo.Utilities.SysWorkFolder.Root, "SuggestionDb");
                }

                if (!System.IO.Directory.Exists(sPath))
                {
                    System.IO.Directory.CreateDirectory(sPath);
                }

                return sPath;
            }
        }

        public override DatabaseType DbType { get; } = DatabaseType.Suggestion;

        /// <summary>
        /// gets the DB query agent
        /// </summary>
        private WQueryAgent GetQueryAgent()
        {
            // Returns null instead of throwing while the database is not open. The agent is
            // created once per instance and then reused.
            if (Initialized == false)
                return null;


            if (m_oQueryAgent == null)
                m_oQueryAgent = WQueryAgent.GetInstance(m_oConnection);

            return m_oQueryAgent;
        }


        public override WQueryAgentBase Agent
        {
            get
            {
                if (m_bInitialized == false)
                {
                    // Reading Agent is enough to open the database. After three recorded failures,
                    // Initialize returns false and Agent returns null.
                    m_bInitialized = Initialize();
                }
                return GetQueryAgent();
            }
        }

        protected override void Dispose(bool bDispose)
        {
            if (bDispose && bDisposed == false)
            {
                try
                {
                    // The agent is disposed before the connection it was built on. Any exception
                    // is swallowed, so base disposal still runs.
                    if (m_oQueryAgent != null)
                        m_oQueryAgent.Dispose();
                    if (m_oConnection != null)
                        m_oConnection.Dispose();
                }
                catch
                {
                }
            }

            base.Dispose(bDispose);
            bDisposed = true;
        }
    }
}
