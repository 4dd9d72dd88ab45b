using System.IO;

namespace imInstallerInterface
{
	/// <summary>
	/// Where the installer tools write their logs: the temp folder, one file per product and action.
	/// </summary>
	public static class WConfigure
	{
		public static string GetRepairUinstallLog(IWAppInfo appInfo, winstallstate state)
		{
			return Path.Combine(Path.GetTempPath(), $"{appInfo?.Guid ?? "weldaVo"}_{state}.log");
		}

		/// <summary>
		/// The result log (/f2) the InstallShield uninstaller writes.
		/// </summary>
		public static string GetISSOutputLog(IWAppInfo appInfo)
		{
			return Path.Combine(Path.GetTempPath(), $"{appInfo.Guid}_iss.log");
		}
	}
}
