using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using jalvoTra;
using Microsoft.Win32;

namespace imInstallerInterface
{
	/// <summary>
	/// Asks each program running from a folder of the named product (its Uninstall entries) to
	/// close, and waits for it.
	/// </summary>
	public class WProcessHandler : IWProcessHandler
	{
		private const int CloseTimeout = 10000;

		protected WProcessHandler() { }

		/// <summary>
		/// False when a program is still running after the wait.
		/// </summary>
		public bool CloseAnyRunningApp(string productName)
		{
			var apps = new Dictionary<string, IWAppInfo>();
			WRegMgr.GetRegBaseKey(WRegMgr.UninstallKey, null, productName, RegistryHive.LocalMachine, ref apps);
			WRegMgr.GetRegWoW6432ProcInfo(WRegMgr.UninstallWow6432Key, null, productName, ref apps);
			var folders = apps.Values.Select(app => app.InstallLocation?.TrimEnd('\\', '/'))
				.Where(folder => !string.IsNullOrEmpty(folder)).ToList();
			var closed = true;
			foreach (var process in Process.GetProcesses())
			{
				using (var p = WProcess.CreateInstance(process))
				{
					if (folders.Any(folder => IsUnder(p, folder)))
					{
						WLogger.Info($"Closing {p.ProcessName} ({p.Id}).");
						process.CloseMainWindow();
						closed = p.WaitForExit(CloseTimeout) && closed;
					}
				}
			}
			return closed;
		}

		private static bool IsUnder(IWProcess process, string folder)
		{
			try
			{
				var file = process.MainModule?.FileName;
				return file != null && file.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				// Processes of other users or sessions cannot be read and are not ours to close.
				return false;
			}
		}

		public static Func<IWProcessHandler> CreateInstance { get; set; } = () => new WProcessHandler();
	}
}
