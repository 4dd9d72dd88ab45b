/*
 * Stores and recovers a database password in a key file beside the database file. WriteEncrypted
 * turns the password into Base64 text through CryptoPassword.EncryptString, keyed by the
 * lower-cased user name, and saves it as ASCII. DecryptAllText reads it back through
 * CryptoPassword.DecryptString and keeps it only if it passes the 6 to 32 alphanumeric check.
 * Failures are logged rather than thrown, and reads then return an empty string.
 */
using weldaVo.Utilities;
using PasswordProtection;
using System;
using System.IO;
using System.Text;

namespace TORVARO.Common
{
    public static class KeyFile
    {
        public static string DecryptAllText(DatabaseType dbType, bool useLowerCaseUserName)
        {
            return DecryptAllText(GetFilePath(dbType), useLowerCaseUserName);
        }

        /// <summary>
        /// The password kept in the key file at that path (a database's key file named after its
        /// file); empty when missing, unreadable or invalid.
        /// </summary>
        public static string DecryptAllText(string KeyFilePath, bool useLowerCaseUserName = true)
        {
            string credential_password = string.Empty;

            try
            {
                // Empty when the file is missing or cannot be decrypted; that skips the check
                // below, and the empty string is returned.
                credential_password = DeserializeKeyFile(KeyFilePath, useLowerCaseUserName);

                if (!string.IsNullOrEmpty(credential_password))
                {
                    // A value of the wrong length or with non-alphanumeric characters is logged
                    // and replaced by an empty string.
                    if (CryptoPassword.IsValid(credential_password, Constants.MIN_PASSWORD_LENGTH, Constants.MAX_PASSWORD_LENGTH))
                    {
                        Log.Info("Database Credential obtained from keyfile.");
                    }
                    else
                    {
                        Log.Error("Database Credential keyfile has invalid characters.");
                        credential_password = string.Empty;
                    }

                }
            }

            catch (Exception ex)
            {
                Log.Error("RetrieveKeyPassword Exception - " + ex.Message);
            }

            return credential_password;
        }

        public static string DecryptAllText(DatabaseType dbType)
        {
            return DecryptAllText(dbType, true);
        }

        private static string GetFilePath(DatabaseType dbType)
        {
            // For example, ...\WCS\imanWCSDB2.sdf becomes ...\WCS\imanWCSDB2.key. Replace changes
            // every ".sdf" in the path, not only the extension.
            return DatabaseFile.GetFilePath(dbType)?.Replace(".sdf", ".key");
        }

        private static string DeserializeKeyFile(string KeyFilePath, bool useLowerCaseUserName)
        {
            string key_password = string.Empty;

            if (VelveMexFile.Exists(KeyFilePath))
            {
                try
                {
                    // EncryptString always keys from the lower-cased user name. For a user named
                    // User1, only the default true reads back what WriteEncrypted wrote, while
                    // false derives the key from "User1" as written.
                    key_password = CryptoPassword.DecryptString(File_ReadAllText(KeyFilePath), useLowerCaseUserName);
                }
                catch (Exception ex)
                {
                    key_password = string.Empty;
                    Log.Error($"Unable to DecryptString at path {KeyFilePath} due to {ex}");
                }
               
            }

            return key_password;
        }

        static string File_ReadAllText(string sPath)
        {
            // The file holds only Base64 text, so reading it as ASCII loses nothing.
            return VelveMexFile.ReadAllTextWithEncoding(sPath, Encoding.ASCII);
        }

        static void File_WriteAllText(string sPath, string sBody)
        {
            VelveMexFile.WriteAllTextWithEncoding(sPath, sBody, Encoding.ASCII);
        }

        //Writes db password in the key file
        public static void WriteEncrypted(string strDBPassword, DatabaseType dbType)
        {
            WriteEncrypted(strDBPassword, GetFilePath(dbType));
        }

        //Writes db password in the key file at that path
        public static void WriteEncrypted(string strDBPassword, string keyFilePath)
        {
            try
            {

                if (VelveMexFile.Exists(keyFilePath))
                {
                    // The old file is removed before encrypting, so if encryption or the write
                    // below fails, no key file remains.
                    File.Delete(keyFilePath); //if it exists, delete it
                }

                try
                {
                    // No validity check happens here: a password outside the 6 to 32 alphanumeric
                    // rule is still written, but DecryptAllText returns empty for it.
                    string protectedPassword = CryptoPassword.EncryptString(strDBPassword);

                    File_WriteAllText(keyFilePath, protectedPassword);

                }
                catch (Exception ex)
                {
                    Log.Error($"Unable to EncryptString at path {keyFilePath} due to {ex}");
                }

            }
            catch (Exception exp)
            {
                Log.Error("KeyFile.WriteEncrypted ::" + exp.Message);
            }
        }
    }
}
