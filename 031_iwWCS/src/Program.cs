using System;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;

using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using seldeRel;
using dalveMex;
using iManEMMCommonObjects;
using weldaVo.iwObjects;

namespace iwWCS
{
    //
    // This Monitors the mailboxes
    // Launched at winlogon
    //
    public class Program
    {

        internal static ManualResetEvent whConfigFileChangedEvent = null; // Config file change event;

        // for monitoring more then onse instance of iWWCS.
        private static Mutex _mutex = new Mutex(true, @"Local\{B3289108-7981-42CD-B3D5-F6F1C9F1FF72}");

        [STAThread]
        static void Main()
        {
            // The mutex was requested as initially owned, but a zero-timeout wait still succeeds
            // or fails on its own, so only the first process on this session gets past here. A
            // later copy returns without touching config or plug-ins.
            if (!_mutex.WaitOne(TimeSpan.Zero, true) || VelveMexProcess.RunsAlready())
            {
                Log.Info("only one instance of iwwcs allowed at a time");
                return;
            }

            // Runs before anything else so that config loading, plug-ins and logging all see the
            // adjusted environment.
            Startup.FixEnvironmentVariables();  // right up top

            // filer to dispose on exit
            // (ok to have a few non managed filers alive at exit because the app is ending )
            FilerMonitor fm = null;
            NotifyWindow notificationWindow = null;
            //
            // NOTES regarding this loop:
            // In Database LOGON mode we can have multiple server connections (each with its
            // own thread apartment etc) and the MonitorThreads for each of these divide up the work
            // (so e.g. each server's monitor thread will handle the mailboxes for that server).
            // The final shutdown will signal any monitor threads still alive to stop when
            // the outlook program terminates or whenthe admin logsout.
            //

            try
            {
                notificationWindow = new NotifyWindow();

                // The notification window is created on a pool thread so the monitor loop below
                // does not wait for it.
                var notifyTask = Task.Run(() => notificationWindow.CreateNotificationWindow());

                ConfigFileReader.Startup();
                // Created after the config reader starts and before the loop, because the disabled
                // branch waits on it and OnConfigChanged sets it.
                whConfigFileChangedEvent = new ManualResetEvent(false);

                WCSPluginLoader.LoadPlugIns();

                WProdCloudLog.Info(@"iwWCS process started", true);

                do
                {
                    // Each pass either runs a full monitor cycle or blocks until the config
                    // changes, then re-checks the shutdown event, so enabling a service in config
                    // restarts monitoring without a new process.
                    if (IsWCSEnabled())
                    {
                        fm = new FilerMonitor();
                        fm.Monitor();
                        fm.Cleanup();
                        Log.Info("Filer monitor cleanup");
                        // Cleared after Cleanup so the finally block does not clean the same
                        // monitor a second time.
                        fm = null;
                        // A config change raised while monitoring must not let the next disabled
                        // wait return at once.
                        whConfigFileChangedEvent.Reset();
                    }
                    else
                    {
                        Log.Info("All filers are disabled.");
                        // The handler is attached only while waiting, so config changes during
                        // monitoring never set the event.
                        ConfigFileReader.OnConfigChange += new ConfigFileReader.ConfigFileChange(OnConfigChanged);
                        whConfigFileChangedEvent.WaitOne();
                        ConfigFileReader.OnConfigChange -= new ConfigFileReader.ConfigFileChange(OnConfigChanged);
                        whConfigFileChangedEvent.Reset();
                    }
                }
                while (!Scheduler.Instance.IsOutlookShutdownEventRaised());

                Log.Info($@"Main: Received shutdown event.");
                
                if (ConfigFileReader.EnableMailboxSync)
                {
                    WProdCloudLog.TrackPerformance(PerformanceMetric.MailboxSync, StatCollector.GetMBSMetrics());
                }
            }
            catch (Exception e)
            {
                Log.Fatal(e.ToString());
            }
            finally
            {
                if (notificationWindow != null)
                {
                    notificationWindow.DestroyNotificationWindow();
                    notificationWindow = null;
                }

                if (fm != null)
                {
                    fm.Cleanup();
                    fm = null;
                }
                // Cleanup done
                ConfigFileReader.Shutdown();

                // Released in finally so a crash in the loop still lets the next logon start a new
                // copy.
                _mutex.ReleaseMutex();
            }

            WProdCloudLog.Info(@"iwWCS process shutdown", true);
            Log.Info("Terminating iwWCS");
            // The process is killed rather than allowed to return, so foreground threads left
            // alive by unmanaged filers cannot keep it running.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// True if any one service is on; only when all are off does Main sit waiting for a config
        /// change.
        /// </summary>
        protected static bool IsWCSEnabled()
        {
            //
            // true if there is atleast one service enabled in iwWCS
            // Services are: InboxFiler, MappedFolder, MailboxSync.
            //

            return ConfigFileReader.EnableInboxFiler
                || ConfigFileReader.ClientSideSendAndFile
                || ConfigFileReader.EnableMappedFolder
                || ConfigFileReader.EnableMailboxSync
                || ReconciliationService.IsServiceEnabled()
                || SearchKeyIndexBuilder.IsServiceEnabled();
        }

        /// <summary>
        /// Raised by the config reader only while Main is subscribed in the all-disabled branch.
        /// </summary>
        private static void OnConfigChanged()
        {
            whConfigFileChangedEvent.Set();
            Log.Debug("Config file changed");
        }
    }
}
