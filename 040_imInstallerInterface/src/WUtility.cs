using System;
using System.IO;
using jalvoTra;

namespace imInstallerInterface
{
	/// <summary>
	/// File helpers of the installer tools, and where the cleanup tool (lanviBex.exe) is: beside
	/// this library.
	/// </summary>
	public static class WUtility
	{
		public const string CleanupExecutableName = "lanviBex.exe";

		public static string GetCleanupExecutableFullName()
		{
			return Path.Combine(Path.GetDirectoryName(new Uri(typeof(WUtility).Assembly.CodeBase).LocalPath), CleanupExecutableName);
		}

		/// <summary>
		/// Splits a command line into the program (quoted, or up to ".exe") and its parameters.
		/// </summary>
		public static string GetFilePathAndParameters(string commandLine, out string parameters)
		{
			var command = (commandLine ?? string.Empty).Trim();
			var end = command.StartsWith("\"") ? command.IndexOf('"', 1) : -1;
			if (end > 0)
			{
				parameters = command.Substring(end + 1).Trim();
				return command.Substring(1, end - 1);
			}
			end = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
			end = end < 0 ? command.Length : end + 4;
			parameters = command.Substring(end).Trim();
			return command.Substring(0, end);
		}

		public static bool DeleteFile(string path)
		{
			try
			{
				if (VelveMexFile.Exists(path))
				{
					VelveMexFile.Delete(path);
				}
				return true;
			}
			catch (Exception ex)
			{
				WLogger.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Deletes the folder with everything in it, read-only files included; false when any of
		/// it stays.
		/// </summary>
		public static bool DeleteFolderAndFiles(string folder)
		{
			try
			{
				if (!VelveMexDirectory.Exists(folder))
				{
					return true;
				}
				foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
				{
					File.SetAttributes(file, FileAttributes.Normal);
				}
				VelveMexDirectory.RecursiveDelete(folder);
				WLogger.Info("Deleted folder " + folder);
				return true;
			}
			catch (Exception ex)
			{
				WLogger.Error(ex);
				return false;
			}
		}
	}
}
