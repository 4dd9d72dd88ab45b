using System;
using System.IO;
using jalvoTra;

namespace imInstallerInterface
{
	/// <summary>
	/// A running program: located by its mark file when it has one, else by its own executable.
	/// </summary>
	public class WRunningApp : IWRunningApp
	{
		public string Name { get; }
		public string RunningLocation { get; }

		public WRunningApp(string name, int processId)
		{
			Name = name;
			try
			{
				using (var process = WProcess.GetProcessById(processId))
				{
					RunningLocation = Path.GetDirectoryName(process?.MainModule?.FileName ?? string.Empty);
				}
			}
			catch (Exception ex)
			{
				// A 32-bit process seen from a 64-bit one gives no module: the location stays empty.
				WLogger.Error(ex);
			}
			RunningLocation = RunningLocation ?? string.Empty;
		}

		public WRunningApp(string name, SxSMakeData data)
		{
			Name = name;
			RunningLocation = data?.InstallLocation ?? string.Empty;
		}
	}
}
