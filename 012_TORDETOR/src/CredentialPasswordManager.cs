/*
 * Gets and stores the database password through the credential manager, keyed by the database type
 * captured at construction.
 */
using System;

namespace TORDETOR
{
    public class CredentialPasswordManager : IPasswordManager
    {
        /// <summary>
        /// Settable factory: the constructor is private, so instances come from this delegate,
        /// which can be replaced.
        /// </summary>
        public static Func<Database, IPasswordManager> CreateInstance { get; set; } = (db) => new CredentialPasswordManager(db);
        private readonly TORVARO.Common.DatabaseType _dbType;

        private CredentialPasswordManager(Database database)
        {
            _dbType = database.DbType;
        }

        /// <summary>
        /// Each read calls the credential manager again; nothing is cached.
        /// </summary>
        public string Password { get { return RetrievePassword(); } }

        public string RetrievePassword()
        {
            var password = TORVARO.Common.CredentialMgr.RetrievePassword(_dbType);
            weldaVo.Utilities.Log.Info($"Got password from credential manager with length = {password.Length}");
            return password;
        }

        public bool StorePassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                weldaVo.Utilities.Log.Info("Password is empty, not storing.");
                return false;
            }

            // Returns true without checking that the store succeeded.
            TORVARO.Common.CredentialMgr.StorePassword(password, _dbType, true);
            return true;
        }
    }
}
