using System;
using System.IO;

namespace jalvoTra
{
	/// <summary>
	/// Log of the installer tools: each line, with its time and level, is appended to LogFile when
	/// one is set, and written to the trace listeners as well.
	/// </summary>
	public static class WLogger
	{
		private static readonly object _lock = new object();

		public static string LogFile { get; set; }

		public static void Info(string message)
		{
			Write("INFO", message);
		}

		public static void Error(string message)
		{
			Write("ERROR", message);
		}

		public static void Error(Exception ex)
		{
			Write("ERROR", ex?.ToString());
		}

		private static void Write(string level, string message)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
			System.Diagnostics.Trace.WriteLine(line);
			string logFile = LogFile;
			if (string.IsNullOrEmpty(logFile))
			{
				return;
			}
			try
			{
				lock (_lock)
				{
					File.AppendAllText(logFile, line + Environment.NewLine);
				}
			}
			catch (Exception)
			{
				// A log that cannot be written must not stop the tool.
			}
		}
	}
}
