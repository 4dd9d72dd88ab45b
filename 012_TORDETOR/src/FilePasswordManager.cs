/*
 * Keeps the database password encrypted in a key file beside the database file, reading it back on
 * every Password access.
 */
using System;
using System.IO;

using weldaVo.Utilities;
using TORVARO.Common;

namespace TORDETOR
{
    public class FilePasswordManager : IPasswordManager
    {
        public static Func<Database, IPasswordManager> CreateInstance { get; set; } = (db) => new FilePasswordManager(db);
        private readonly string _keyFilePath;

        private FilePasswordManager(Database database)
        {
            // Same path as the database file with the extension swapped, so data/store.db maps to
            // data/store.key.
            _keyFilePath = Path.ChangeExtension(database.DBFilePath, ".key");
        }
        
        public string Password { get { return RetrievePassword(); } }

        public string RetrievePassword()
        {
            // Stays empty when no key file exists, which callers see as an empty password.
            var password = String.Empty;

            if (VelveMexFile.Exists(_keyFilePath))
            {
                password = KeyFile.DecryptAllText(_keyFilePath);
                if (string.IsNullOrEmpty(password))
                {
                    //It could be an old style password; let's try to get it
                    Log.Info("It could be an old style password; let's try to get it");
                    // The only difference from the first decrypt call is the false argument.
                    password = KeyFile.DecryptAllText(_keyFilePath, false);
                }
            }
            Log.Info($"Got password from file with length = {password.Length}");
            return password;
        }

        public bool StorePassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                Log.Info("Password is empty, not storing.");
                return false;
            }

            KeyFile.WriteEncrypted(password, _keyFilePath);
            // Success is judged only by the key file being present after the write.
            return (VelveMexFile.Exists(_keyFilePath));
        }
    }
}
