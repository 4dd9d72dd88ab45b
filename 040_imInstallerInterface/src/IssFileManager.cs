using System;
using System.Collections.Generic;
using System.IO;
using jalvoTra;

namespace imInstallerInterface
{
	/// <summary>
	/// InstallShield silent-mode files: the uninstall response file (uninstall.iss, beside the
	/// product's setup.exe) and the result log, whose [ResponseResult] section holds ResultCode.
	/// </summary>
	public static class IssFileManager
	{
		public const string UninstallIssFileName = "uninstall.iss";

		private static readonly Dictionary<int, string> ResultTexts = new Dictionary<int, string>
		{
			{ 0, "Success." },
			{ -1, "General error." },
			{ -2, "Invalid mode." },
			{ -3, "Required data not found in the response file." },
			{ -4, "Not enough memory available." },
			{ -5, "File does not exist." },
			{ -6, "Cannot write to the response file." },
			{ -7, "Unable to write to the log file." },
			{ -8, "Invalid path to the response file." },
			{ -9, "Not a valid list type." },
			{ -10, "Data type is invalid." },
			{ -11, "Unknown error during setup." },
			{ -12, "Dialog boxes are out of order." },
			{ -51, "Cannot create the specified folder." },
			{ -52, "Cannot access the specified file or folder." },
			{ -53, "Invalid option selected." },
			{ 3010, "A restart is required to complete the uninstall." },
		};

		/// <summary>
		/// result is the response file's path; false when it is not there.
		/// </summary>
		public static bool GetUninstIssFile(IWAppInfo appInfo, out string result)
		{
			var setup = WUtility.GetFilePathAndParameters(appInfo.UninstallString, out _);
			result = Path.Combine(Path.GetDirectoryName(setup), UninstallIssFileName);
			return VelveMexFile.Exists(result);
		}

		/// <summary>
		/// ResultCode from the log's [ResponseResult] section; -1 when it cannot be read.
		/// </summary>
		public static int GetResponseResult(string outputLog)
		{
			try
			{
				var section = string.Empty;
				foreach (var raw in File.ReadAllLines(outputLog))
				{
					var line = raw.Trim();
					if (line.StartsWith("[") && line.EndsWith("]"))
					{
						section = line;
					}
					else if (section.Equals("[ResponseResult]", StringComparison.OrdinalIgnoreCase) &&
						line.StartsWith("ResultCode=", StringComparison.OrdinalIgnoreCase) &&
						int.TryParse(line.Substring("ResultCode=".Length), out int code))
					{
						return code;
					}
				}
				WLogger.Error("No ResultCode in " + outputLog);
			}
			catch (Exception ex)
			{
				WLogger.Error(ex);
			}
			return -1;
		}

		public static string GetRepairResponseString(int result)
		{
			return $"ResultCode {result}: " + (ResultTexts.TryGetValue(result, out string text) ? text : "Unknown result.") + Environment.NewLine;
		}
	}
}
