using System;
using Microsoft.Win32;

namespace imInstallerInterface
{
	/// <summary>
	/// A product read from its Uninstall subkey. A bundle is an entry with a BundleCachePath; a
	/// side-by-side bundle also carries "SxS" in its BundleTag. InstallShield products are
	/// uninstalled by a setup.exe kept under "InstallShield Installation Information".
	/// </summary>
	public class WAppInfo : WAppInfoBase, IWAppInfo
	{
		public string UninstallString { get; private set; }
		public string BundleCachePath { get; private set; }
		public string BundleTag { get; private set; }
		public Version Version { get; private set; }

		public bool IsInstallShield => UninstallString?.IndexOf("InstallShield", StringComparison.OrdinalIgnoreCase) >= 0;
		public bool IsBundle => !string.IsNullOrEmpty(BundleCachePath);
		public bool IsSxSBundle => IsBundle && BundleTag?.IndexOf("SxS", StringComparison.OrdinalIgnoreCase) >= 0;

		private WAppInfo(string guid, RegistryKey key)
			: base(guid, key.GetValue("DisplayName") as string, key.GetValue("InstallLocation") as string)
		{
			UninstallString = key.GetValue("UninstallString") as string;
			BundleCachePath = key.GetValue("BundleCachePath") as string;
			BundleTag = key.GetValue("BundleTag") as string;
			Version = System.Version.TryParse(key.GetValue("DisplayVersion") as string, out Version v) ? v : new Version(0, 0);
		}

		/// <summary>
		/// Null when parent has no subkey named guid.
		/// </summary>
		public static WAppInfo FromRegistry(RegistryKey parent, string guid)
		{
			using (var key = parent?.OpenSubKey(guid, false))
			{
				return key == null ? null : new WAppInfo(guid, key);
			}
		}
	}
}
