using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace lanviBex.Tests
{
	/// <summary>
	/// Test products in Mono's registry, moved to a temp folder (MONO_REGISTRY_PATH) before the
	/// first registry use: Uninstall entries, dependency keys and install folders.
	/// </summary>
	public static class Installed
	{
		public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
		public static readonly string Registry = Path.Combine(Path.GetTempPath(), "lanviBex.Tests-registry");

		static Installed()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
		}

		/// <summary>
		/// Seeds a product; returns its GUID.
		/// </summary>
		public static string Product(string name, string version, string folder)
		{
			var guid = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "app.dll"), version);
			using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(UninstallKey + guid))
			{
				key.SetValue("DisplayName", name);
				key.SetValue("DisplayVersion", version);
				key.SetValue("InstallLocation", folder);
			}
			Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"Installer\Dependencies\" + guid).Close();
			return guid;
		}

		public static bool Has(string guid)
		{
			using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(UninstallKey + guid))
			{
				return key != null;
			}
		}

		/// <summary>
		/// Runs a copy of sleep under the given process name.
		/// </summary>
		public static Process Run(string name, string folder)
		{
			var exe = Path.Combine(folder, name);
			File.Copy("/bin/sleep", exe, true);
			Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
			return Process.Start(new ProcessStartInfo(exe, "60") { UseShellExecute = false });
		}
	}
}
