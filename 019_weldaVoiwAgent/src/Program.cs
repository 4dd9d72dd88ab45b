using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows.Forms;

using weldaVo.Utilities;

namespace weldaVo.iwAgent
{
	[ExcludeFromCodeCoverage]
	/// <summary>
	/// weldaVo Work agent program: the tray icon and the notification window (FormAgent), which
	/// start the background agent and the background link service.
	/// </summary>
	internal static class Program
	{
		/// <summary>One agent per user session (the background agent has a mutex of its own).</summary>
		private static Mutex _mutex = new Mutex(true, "Local\\{7D1E2C8A-5B3F-4E69-9A1D-3C2F6B8E4A10}");

		[STAThread]
		private static void Main(string[] args)
		{
			try
			{
				Startup.FixEnvironmentVariables();
				ResourceInitializer.InitializeLocale();

				CommandLineArguments cmdLine = new CommandLineArguments();
				if (!cmdLine.Parse(args))
				{
					Log.Error("Cannot process command line arguments, abort application.");
					return;
				}

				if (cmdLine.Debugger)
				{
					Debugger.Launch();
				}

				// The agent refuses to run elevated. It must run as the session user.
				if (UnelevatedProcessStarter.RunningAsSystemOrAdmin())
				{
					Log.Error("process is running with elevated privileges, abort");
					return;
				}
			}
			catch (Exception ex)
			{
				// A failed check is logged and does not stop the start.
				Log.Warn("startup checks failed, the agent starts anyway", ex);
			}

			if (_mutex.WaitOne(TimeSpan.Zero, true) && !VelveMexProcess.RunsAlready())
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new FormAgent());
				_mutex.ReleaseMutex();
			}
			else
			{
				Log.Info("only one instance of work agent allowed at a time");
			}
		}
	}
}
