/*
 * Starts the work agent: it adjusts environment variables and the UI culture, parses the command
 * line, can launch a debugger, and aborts when running as system or administrator, while an
 * exception in these checks is only logged. It then runs a Windows Forms message loop on
 * AgentAppContext only when the session mutex and a process check both find no other instance.
 * ResourceInitializer sets a configured custom UI culture as the default thread UI culture.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows.Forms;

using weldaVo.Utilities;
using weldaVo.iwCommands;
using weldaVo.iwObjects;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.LocalizableRes;

namespace weldaVo.iwAgent
{
	[ExcludeFromCodeCoverage]
	/// <summary>
	/// weldaVo Work agent program.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// The Local prefix scopes the name to the current logon session, and the mutex is
		/// requested as initially owned when it is created.
		/// </summary>
		private static Mutex _mutex = new Mutex(true, "Local\\{0F0935DF-29A8-4FF6-B2D5-758BB947577C}");

		[STAThread]
		/// <summary>
		/// weldaVo Work agent program entry.
		/// </summary>
		private static void Main(string[] args)
		{
			try
			{
				Startup.FixEnvironmentVariables();
				ResourceInitializer.InitializeLocale();

				CommandLineArguments cmdLine = new CommandLineArguments();
				cmdLine.Parse(args);

				if (!cmdLine.Parse(args))
				{
					Log.Error("Cannot process command line arguments, abort application.");
					return;
				}

				if (cmdLine.Debugger)
				{
					Debugger.Launch();
				}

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

			// A zero timeout means a second instance does not wait for the mutex and only logs;
			// Application.Run blocks until AgentAppContext ends its loop.
			if (_mutex.WaitOne(TimeSpan.Zero, true) && !VelveMexProcess.RunsAlready())
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new AgentAppContext());
				_mutex.ReleaseMutex();
			}
			else
			{
				Log.Info("only one instance of background work agent allowed at a time");
			}
		}
	}

	public static class ResourceInitializer
	{
		public static void InitializeLocale()
		{
			if (Locale.CustomUICulture != null)
			{
				System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = Locale.CustomUICulture;
			}
		}
	}
}
