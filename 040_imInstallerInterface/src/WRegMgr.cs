using System;
using System.Collections.Generic;
using System.Linq;
using jalvoTra;
using Microsoft.Win32;

namespace imInstallerInterface
{
	/// <summary>
	/// The products' Uninstall entries (HKLM, native and WOW6432Node) and their dependency keys
	/// under the classes root. A delete returns false when the key is not there, or throws when
	/// throwOnMissingSubKey is set.
	/// </summary>
	public static class WRegMgr
	{
		public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
		public const string UninstallWow6432Key = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

		public static bool DeleteUninstallBasekey(string path, string guid, RegistryHive hive, bool throwOnMissingSubKey)
		{
			using (var baseKey = OpenBaseKey(hive))
			using (var key = baseKey.OpenSubKey(path, true))
			{
				using (var subKey = key?.OpenSubKey(guid, false))
				{
					if (subKey == null)
					{
						if (throwOnMissingSubKey)
						{
							throw new ArgumentException($"{baseKey.Name}\\{path}\\{guid} does not exist.");
						}
						return false;
					}
				}
				key.DeleteSubKeyTree(guid);
				WLogger.Info($"Deleted {baseKey.Name}\\{path}\\{guid}.");
				return true;
			}
		}

		public static bool DeleteUninstallWow6432Key(string path, string guid, bool throwOnMissingSubKey)
		{
			return DeleteUninstallBasekey(path, guid, RegistryHive.LocalMachine, throwOnMissingSubKey);
		}

		public static bool DeleteClasskey(string path, string guid, bool throwOnMissingSubKey)
		{
			return DeleteUninstallBasekey(path, guid, RegistryHive.ClassesRoot, throwOnMissingSubKey);
		}

		/// <summary>
		/// Deletes the product's entry from the native Uninstall key, else from WOW6432Node.
		/// </summary>
		public static bool DeleteUninstallKey(string guid, bool throwOnMissingSubKey)
		{
			return DeleteUninstallBasekey(UninstallKey, guid, RegistryHive.LocalMachine, false) ||
				DeleteUninstallWow6432Key(UninstallWow6432Key, guid, throwOnMissingSubKey);
		}

		/// <summary>
		/// Marks the HKLM key at path as cleaned up; false when the key is not there.
		/// </summary>
		public static bool SetCleanedupKey(string path)
		{
			using (var baseKey = OpenBaseKey(RegistryHive.LocalMachine))
			using (var key = baseKey.OpenSubKey(path, true))
			{
				key?.SetValue("CleanedUp", 1, RegistryValueKind.DWord);
				return key != null;
			}
		}

		/// <summary>
		/// The product's entry from the native Uninstall key, else from WOW6432Node; null when
		/// neither has it.
		/// </summary>
		public static IWAppInfo GetProcInfoByGuid(string guid)
		{
			using (var baseKey = OpenBaseKey(RegistryHive.LocalMachine))
			{
				foreach (var path in new[] { UninstallKey, UninstallWow6432Key })
				{
					using (var key = baseKey.OpenSubKey(path, false))
					{
						var info = WAppInfo.FromRegistry(key, guid);
						if (info != null)
						{
							return info;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Adds to list (by GUID) every entry under path whose DisplayName is displayName or whose
		/// InstallLocation is installLocation; empty criteria match nothing.
		/// </summary>
		public static void GetRegBaseKey(string path, string installLocation, string displayName, RegistryHive hive, ref Dictionary<string, IWAppInfo> list)
		{
			using (var baseKey = OpenBaseKey(hive))
			using (var key = baseKey.OpenSubKey(path, false))
			{
				if (key == null)
				{
					return;
				}
				foreach (var guid in key.GetSubKeyNames())
				{
					var info = WAppInfo.FromRegistry(key, guid);
					if (info != null && !list.ContainsKey(guid) &&
						(SameText(info.DisplayName, displayName) || SameText(TrimFolder(info.InstallLocation), TrimFolder(installLocation))))
					{
						list.Add(guid, info);
					}
				}
			}
		}

		public static void GetRegWoW6432ProcInfo(string path, string installLocation, string displayName, ref Dictionary<string, IWAppInfo> list)
		{
			GetRegBaseKey(path, installLocation, displayName, RegistryHive.LocalMachine, ref list);
		}

		/// <summary>
		/// The latest build among the entries: the highest DisplayVersion that is not a bundle;
		/// null when there is none.
		/// </summary>
		public static IWAppInfo GetCurrentProduct(Dictionary<string, IWAppInfo> list)
		{
			return list.Values.OfType<WAppInfo>().Where(info => !info.IsBundle && !info.IsSxSBundle)
				.OrderByDescending(info => info.Version).FirstOrDefault();
		}

		private static RegistryKey OpenBaseKey(RegistryHive hive)
		{
			return WRegistryKey.OpenBaseKey(hive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
		}

		private static bool SameText(string a, string b)
		{
			return !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		private static string TrimFolder(string folder)
		{
			return folder?.TrimEnd('\\', '/');
		}
	}
}
