// Stand-in for CredentialManagement.Credential: the Windows Credential Manager is not here, so each
// credential is one small file in a per-user store folder (CREDENTIAL_STORE, else local app data).
using System;
using System.IO;
using System.Text;

namespace CredentialManagement
{
	public enum CredentialType
	{
		Generic = 1,
		DomainPassword = 2,
	}

	public enum PersistanceType
	{
		Session = 1,
		LocalComputer = 2,
		Enterprise = 3,
	}

	/// <summary>
	/// One stored credential, found by its Target and Type: Save writes it, Load reads it back,
	/// Delete removes it.
	/// </summary>
	public class Credential : IDisposable
	{
		public string Username { get; set; }
		public string Password { get; set; }
		public string Target { get; set; }
		public CredentialType Type { get; set; } = CredentialType.Generic;
		public PersistanceType PersistanceType { get; set; } = PersistanceType.Session;

		/// <summary>The store folder: CREDENTIAL_STORE when set, else CredentialStore under local app data.</summary>
		public static string StoreFolder
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable("CREDENTIAL_STORE");
				if (string.IsNullOrEmpty(folder))
				{
					folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CredentialStore");
				}
				return folder;
			}
		}

		private string FilePath
		{
			get
			{
				if (string.IsNullOrEmpty(Target))
				{
					throw new InvalidOperationException("Target must be set.");
				}
				string name = Convert.ToBase64String(Encoding.UTF8.GetBytes(Type + "|" + Target)).Replace('/', '_');
				return Path.Combine(StoreFolder, name + ".cred");
			}
		}

		public bool Save()
		{
			Directory.CreateDirectory(StoreFolder);
			File.WriteAllLines(FilePath, new[]
			{
				Target,
				Username ?? string.Empty,
				((int)PersistanceType).ToString(),
				Convert.ToBase64String(Encoding.UTF8.GetBytes(Password ?? string.Empty)),
			});
			return true;
		}

		public bool Load()
		{
			string path = FilePath;
			if (!File.Exists(path))
			{
				return false;
			}
			string[] lines = File.ReadAllLines(path);
			Username = lines[1];
			PersistanceType = (PersistanceType)int.Parse(lines[2]);
			Password = Encoding.UTF8.GetString(Convert.FromBase64String(lines[3]));
			return true;
		}

		public bool Delete()
		{
			string path = FilePath;
			if (!File.Exists(path))
			{
				return false;
			}
			File.Delete(path);
			return true;
		}

		public void Dispose()
		{
			Password = null;
		}
	}
}
