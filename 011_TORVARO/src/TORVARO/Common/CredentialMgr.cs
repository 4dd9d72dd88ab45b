using CredentialManagement;
using weldaVo.Utilities;
using System;

namespace TORVARO.Common
{
	public static class CredentialMgr
	{
        static string GetCredentialName(DatabaseType dbType)
        {
            // These targets identify the stored credentials; renaming one leaves passwords saved
            // under the old name unreachable.
            return dbType == DatabaseType.WCS ? "iManWCSDB" : "iManWorkDB";
        }

		/// <summary>
		/// This empties the credential manager so that may store the credential again.
		/// </summary>
		private static void DeleteStorePassword(DatabaseType dbType)
		{
			try
			{
				using (var credential = new Credential())
				{
					credential.Username = Environment.UserName;
					credential.Target = GetCredentialName(dbType);

					credential.Load();
					credential.Delete();
				}
			}

			catch (Exception ex)
			{
				Log.Error("Initialize database - DeleteStorePassword: " + ex.Message);
			}
		}

		/// <summary>
		/// This stores the database password encrypted in the Windows Credential Manager
		/// </summary>
		public static void StorePassword(string password, DatabaseType dbType, bool bOverwrite)
		{
			try
			{
				// Existence goes through RetrievePassword, so a stored password that fails IsValid
				// counts as absent and is replaced even when bOverwrite is false.
				if (bOverwrite || !CredentialExists(dbType))
				{
					// A failed delete is logged inside DeleteStorePassword and does not stop the
					// save below.
					DeleteStorePassword(dbType);

					using (var credential = new Credential())
					{
						credential.Username = Environment.UserName;
						credential.Password = password;
						credential.Target = GetCredentialName(dbType);
						credential.Type = CredentialType.Generic;
						credential.PersistanceType = PersistanceType.Enterprise;
						credential.Save();
					}
				}
			}

			catch (Exception ex)
			{
				Log.Error("Initialize database - StorePassword: " + ex.Message);
			}
		}

		/// <summary>
		/// This returns true if the credential exists in the
		/// Windows Credential Manager
		/// </summary>
		/// <param name="dbType"> Whether to look for WCS Db password</param>
		static bool CredentialExists(DatabaseType dbType)
		{
			return !String.IsNullOrEmpty(RetrievePassword(dbType));
		}

		/// <summary>
		/// This returns the password that is stored in the Windows Credential Manager
		/// </summary>
		/// <returns>RetrieveCredentialPassword</returns>
		public static string RetrievePassword(DatabaseType dbType)
		{
			// Stays empty when loading throws or the stored value fails validation.
			string credential_password = "";

			try
			{
				using (var credential = new Credential())
				{
					credential.Username = Environment.UserName;
					credential.Target = GetCredentialName(dbType);
					credential.Type = CredentialType.Generic;
					credential.PersistanceType = PersistanceType.Enterprise;
					credential.Load();

					// Only 6 to 32 ASCII letters and digits are returned; anything else yields an
					// empty string.
					if (PasswordProtection.CryptoPassword.IsValid(credential.Password, Constants.MIN_PASSWORD_LENGTH, Constants.MAX_PASSWORD_LENGTH))
					{
						credential_password = credential.Password;
					}
					else
					{
						Log.Error("Database Credential has invalid characters.");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("RetrieveCredentialPassword Exception - " + ex.Message);
			}

			return credential_password;
		}
	}
}
