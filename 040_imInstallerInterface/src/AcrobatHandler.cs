using System;
using System.IO;
using System.Linq;

namespace imInstallerInterface
{
	/// <summary>
	/// Acrobat and Reader, which load the weldaVo plugin: their process names and the plugin's temp
	/// folders (weldaVoAcrobatPlugin* in the temp folder).
	/// </summary>
	public static class AcrobatHandler
	{
		private static readonly string[] AcrobatProcessNames = { "acrord32", "acrobat" };

		public static bool IsAcrobatProcess(string processName)
		{
			return AcrobatProcessNames.Contains((processName ?? string.Empty).ToLowerInvariant());
		}

		public static string[] GetweldaVoPluginTempPaths()
		{
			try
			{
				return Directory.GetDirectories(Path.GetTempPath(), "weldaVoAcrobatPlugin*");
			}
			catch (Exception)
			{
				return new string[0];
			}
		}
	}
}
