/*
 * Tests database-password storage against a registry and a credential store placed under one
 * shared temp folder. The static constructor sets the environment variables that name those
 * places. Each instance then writes two LocalMachine settings that point the databases at a fresh
 * per-test folder, and Dispose removes them. The tests check where database and key files land,
 * that the key file gives the password back without holding it as plain text, that the credential
 * store overwrites only when asked, and that random passwords pass validation.
 */
using System;
using System.IO;
using Microsoft.Win32;
using PasswordProtection;
using TORVARO.Common;
using Xunit;

namespace TORVARO.Tests
{
	/// <summary>
	/// The database password kept in the key file and in the credential store, with the database
	/// folders taken from the settings; registry and stores live in a temp folder.
	/// </summary>
	public class PasswordStoreTests : IDisposable
	{
		/// <summary>
		/// Root is shared by every instance, while each test gets its own GUID-named database
		/// folder under it, so a key file written by one test is not seen by the next.
		/// </summary>
		private static readonly string Root = Path.Combine(Path.GetTempPath(), "TORVARO.Tests");
		private readonly string _dbFolder = Path.Combine(Root, Guid.NewGuid().ToString("N"));

		/// <summary>
		/// A static constructor runs once, before the first instance is created, so the variables
		/// are set before any constructor writes to the registry.
		/// </summary>
		static PasswordStoreTests()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
			Environment.SetEnvironmentVariable("CREDENTIAL_STORE", Path.Combine(Root, "credentials"));
		}

		/// <summary>
		/// DatabaseFile and KeyFile resolve their folders from these two values, as the first two
		/// tests assert.
		/// </summary>
		public PasswordStoreTests()
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryConstants.EFS_REG_HIVE))
			{
				key.SetValue("DBFilePath", _dbFolder);
			}
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryConstants.WCSDB_REG_PATH))
			{
				key.SetValue("WCSDB Path", Path.Combine(_dbFolder, "wcs"));
			}
		}

		/// <summary>
		/// Passing false lets DeleteSubKeyTree return quietly when a key is already gone; removing
		/// both keys means the next test's constructor writes its own folder.
		/// </summary>
		public void Dispose()
		{
			Registry.LocalMachine.DeleteSubKeyTree(RegistryConstants.EFS_REG_HIVE, false);
			Registry.LocalMachine.DeleteSubKeyTree(RegistryConstants.WCSDB_REG_PATH, false);
		}

		[Fact]
		public void DatabaseFilesGoToTheConfiguredFolders()
		{
			Assert.Equal(Path.Combine(_dbFolder, DatabaseFile.SUGGESTION_DB_NAME), DatabaseFile.GetFilePath(DatabaseType.Suggestion));
			Assert.Equal(Path.Combine(_dbFolder, "wcs", DatabaseFile.WCS_DB_NAME), DatabaseFile.GetFilePath(DatabaseType.WCS));
			// Nothing in this test creates the wcs folder, so resolving the WCS path is expected
			// to create it.
			Assert.True(Directory.Exists(Path.Combine(_dbFolder, "wcs")));
		}

		[Fact]
		public void KeyFileRoundTripsThePasswordBesideTheDatabase()
		{
			KeyFile.WriteEncrypted("Secret42pw", DatabaseType.Suggestion);

			// The key file has a fixed name and sits beside the Suggestion database in this test's
			// folder.
			string keyFile = Path.Combine(_dbFolder, "torvaRoDB2.key");
			Assert.True(File.Exists(keyFile));
			Assert.DoesNotContain("Secret42pw", File.ReadAllText(keyFile));
			Assert.Equal("Secret42pw", KeyFile.DecryptAllText(DatabaseType.Suggestion));
			// No WCS key file exists in this test's fresh folder, so reading it is expected to
			// give an empty string.
			Assert.Equal(string.Empty, KeyFile.DecryptAllText(DatabaseType.WCS));
		}

		[Fact]
		public void KeyFileWithAnInvalidPasswordGivesNone()
		{
			// The write itself succeeds; a password with a space and an exclamation mark is only
			// rejected when read back.
			KeyFile.WriteEncrypted("not valid!", DatabaseType.WCS);

			Assert.Equal(string.Empty, KeyFile.DecryptAllText(DatabaseType.WCS));
		}

		[Fact]
		public void CredentialStoreKeepsThePasswordUntilOverwritten()
		{
			// The third argument decides overwriting: with false the second store leaves the first
			// password in place, and with true it replaces it.
			CredentialMgr.StorePassword("First123", DatabaseType.WCS, true);
			CredentialMgr.StorePassword("Second456", DatabaseType.WCS, false);
			Assert.Equal("First123", CredentialMgr.RetrievePassword(DatabaseType.WCS));

			CredentialMgr.StorePassword("Second456", DatabaseType.WCS, true);
			Assert.Equal("Second456", CredentialMgr.RetrievePassword(DatabaseType.WCS));

			// An invalid stored password reads back as an empty string rather than as the stored
			// text.
			CredentialMgr.StorePassword("bad pass", DatabaseType.WCS, true);
			Assert.Equal(string.Empty, CredentialMgr.RetrievePassword(DatabaseType.WCS));
		}

		[Fact]
		public void RandomPasswordsAreValidAndUserEncryptionRoundTrips()
		{
			string password = CryptoPassword.CreateRandomPassword(Constants.MAX_PASSWORD_LENGTH);

			Assert.True(CryptoPassword.IsValid(password, Constants.MIN_PASSWORD_LENGTH, Constants.MAX_PASSWORD_LENGTH));
			Assert.False(CryptoPassword.IsValid("short", Constants.MIN_PASSWORD_LENGTH, Constants.MAX_PASSWORD_LENGTH));
			// The same null second argument is passed to both encrypt and decrypt, and the round
			// trip must return the random password unchanged.
			Assert.Equal(password, CryptoPassword.UserDecryptAsString(CryptoPassword.UserEncrypt(password, null), null));
		}
	}
}
