using System;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwlBackground
{
   /// <summary>
   /// main driver module
   /// </summary>
   [ExcludeFromCodeCoverage]
   static class Program
    {
        /// <summary>
        /// "Local\\" scopes the mutex name to the current session. Initial ownership is requested
        /// when the type is initialized.
        /// </summary>
        static Mutex _mutex = new Mutex(true, "Local\\{C402B479-B607-488B-9AED-6080053DC542}"); // Enforce single instance of the background iwl process under given user / desktop context

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // abort if elevated
            try
            {
                // Every startup check is in one try block, so an exception skips the remaining
                // checks, including the elevation check, and startup goes on.
                Startup.FixEnvironmentVariables();

                // Setup resource culture for exceptions
                ResourceInitializer.InitializeLocale();
                
                CommandLineArguments arguments = new CommandLineArguments();

                arguments.Parse(args);

                if (!arguments.Parse(args))
                {
                    Log.Error("Cannot process command line arguments, abort application.");
                    return;
                }

                if (arguments.Debugger)
                {
                    System.Diagnostics.Debugger.Launch();
                }

                // An elevated process exits here, so link handling runs only without elevation.
                if (UnelevatedProcessStarter.RunningAsSystemOrAdmin())
                {
                    Log.Error("process is running with elevated privileges, abort");
                    return;
                }
            }
            catch (Exception ex)
            {
                // privilege related exceptions do not affect the main functionality flow
                Log.Warn("startup checks failed, the service starts anyway", ex);
            }

            // A zero timeout makes a second instance give up at once instead of waiting. The
            // process check is a second guard.
            if (_mutex.WaitOne(TimeSpan.Zero, true) && !VelveMexProcess.RunsAlready())
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Application.Run(new WAppContext());

                // Released only after the message loop ends.
                _mutex.ReleaseMutex();
            }
            else
            {
                Log.Info("only one instance of background iwl process allowed at a time");
            }
        }
    }
}
