using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Link;
namespace weldaVo.iwlnrl
{
	public class WProgram
	{
		protected WProgram() { }
		/// <summary>
		/// PDMCLOUD-27342, allow Edge browser to pass the NRL process check
		/// PDMCLOUD-28186, support allowed browsers
		/// PDMCLOUD-27192, disallow to invoke NRL link trough web browser via injection attack
		/// defect 2553 support nrl file
		/// </summary>
		public static long Execute(string[] args)
		{
			// Logged before parsing, so failing arguments are still recorded.
			ReportContext(args);
			// Failure here only means the DPI setting is unsupported, so it is logged and startup
			// continues.
			try
			{
				StaticMethods.SetProcessDpiAwareness(NativeMethods.PROCESS_DPI_AWARENESS.PROCESS_SYSTEM_DPI_AWARE);
			}
			catch (Exception ex)
			{
				// ENTCLOUD-9333 : this is for support triages. no action is required.
				WProdCloudLog.PublishException(ExceptionType.Warning, ex, "SetProcessDpiAwareness not supported");
			}

			var input = new WCmdLineArgs();
			if (!input.Parse(args))
			{
				Log.Error("Cannot process command line arguments, abort application.");
				// Every abort path returns -1.
				return -1;
			}

			if (input.Debugger)
			{
				Debugger.Launch();
			}
			LinkHandler<WCmdLineArgs> handler = null;
			// Parse already guarantees that only one of Iwl and Nrl is set.
			if (!string.IsNullOrEmpty(input.Iwl))
			{
				handler = ShellIwlHandler.CreateInstance();
			}
			else if (!string.IsNullOrEmpty(input.Nrl))
			{
				handler = NrlHandler.CreateInstance();
			}
			// defensive programming
			if (null == handler)
			{
				Log.Error("failed to create link handler, abort application.");
				return -1;
			}

			// PDMCLOUD-27192
			try
			{
				// PDMCLOUD-28186
				// PDMCLOUD-27346 support Edge browser
				var whiteList = ParentProcessUtilities.GetAllowedBrowsers();
				// The caller is checked before the handler runs, so a link launched from a browser
				// not on the allowed list does nothing.
				var parentProcess = VelveMexProcess.CreateInstance(ParentProcessUtilities.GetParentProcess());
				Log.Info($"calling process: {parentProcess?.Id} <{parentProcess?.ProcessName}>");
				WProdCloudLog.Info($"calling process: {parentProcess?.Id} <{parentProcess?.ProcessName}>", true);
				string name = parentProcess?.ProcessName.ToLowerInvariant();
				// Edge is seen as runtimebroker, so the parent process name alone cannot identify
				// it.
				if (name == "runtimebroker" && ParentProcessUtilities.IsRuntimeBrokerFromMicrosoftEdge(parentProcess.Id) &&
					!whiteList.Contains("edge"))
				{
					Log.Info("calling from Microsoft Edge is not allowed, abort");
					return -1;
				}
				// Names are compared in lowercase without ".exe". The allowed browser list can
				// readmit any of these.
				if (!string.IsNullOrEmpty(name) && Array.IndexOf(new string[] { "iexplore", "chrome", "firefox", "opera" }, name) >= 0 && !whiteList.Contains(name))
				{
					WProdCloudLog.Error("calling from browser is not allowed, abort", true);
					return -1;
				}
			}
			catch (Exception ex)
			{
				// ENTCLOUD-9333 : this is for support triages. no action is required.
				WProdCloudLog.PublishException(ExceptionType.Warning, ex, "checking calling process");
			}

			var result = handler.Execute(input);
			Log.Debug($"Execution result: {result}");
			// Logoff runs after a normal return from Execute, whatever its result.
			handler.Logoff();
			return result;
		}

		private static void ReportContext(string[] args)
		{
			try
			{
				// Only the debug level pays for the identity and session lookups.
				if (Log.IsDebugEnabled)
				{
					if (args != null)
					{
						var arguments = string.Join(" ", args);
						Log.Debug("arguments: " + arguments);
					}
					// report session ID, iwlnrl process may fail to contact with parent process after a user session logs off
					int sessionId = Process.GetCurrentProcess().SessionId;
					Log.Debug($"The current process session ID is {sessionId}.");
					using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
					{
						bool runningUnderSystemIdentity = identity.IsSystem;
						Log.Debug($"runningUnderSystemIdentity: {runningUnderSystemIdentity}");
					}
				}
			}
			catch
			{
				// ignore
			}
		}
	}
}
