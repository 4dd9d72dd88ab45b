/*
 * Runs an installed product's uninstaller and then a cleanup executable as hidden child processes,
 * turning their progress into ProgressReport updates, Status changes and failure events.
 * StartUninstallAsync takes the product and bundle from the IWAppInfoManager, closes running
 * instances, prepares the ISS answer and output files, and runs the InstallShield uninstaller; a
 * result of 0 chains into cleanup in uninstall mode, and with no product it goes straight to
 * cleanup. StartCleanupAsync runs the cleanup alone. Both child runs use the same pattern: stream
 * handlers that complete a TaskCompletionSource at end of stream, a polling task that waits for
 * the process and its children, and a 20-minute limit. Instance state such as _errorData,
 * CurrentAppInfo and SxsBundleInfo carries over from the uninstall into the chained cleanup.
 */
using System;
using System.Threading.Tasks;
using jalvoTra;
using imInstallerInterface;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Linq;

namespace telveTo
{
    public class WUninstallHandler : IWUninstallHandler
    {
        /// <summary>
        /// Raised by CanUninstall when CloseAnyRunningApp does not succeed.
        /// </summary>
        public event EventHandler UninstallCancelled;
        /// <summary>
        /// Raised with the log path and either the collected error text or the exit code, when the
        /// uninstall fails, throws, or the kill after a timeout throws.
        /// </summary>
        public event RepairUninstallHandler UninstallFailed;
        /// <summary>
        /// Cleanup counterpart of UninstallFailed, raised from the same kinds of points in the
        /// cleanup run.
        /// </summary>
        public event RepairUninstallHandler CleanupFailed;
        /// <summary>
        /// Collects stderr lines and handler exceptions; cleared at the start of a standalone
        /// uninstall or cleanup but kept when cleanup is chained, so failure messages can span both
        /// runs.
        /// </summary>
        private readonly StringBuilder _errorData;

        /// <summary>
        /// Set alongside report.Status at nearly every step, so it holds the last state reported.
        /// </summary>
        public EStatus Status { get; set; }

        private IWProcessHandler ProcessHandler { get; set; }

        private IWAppInfoManager WUninstallManager { get; set; }

        protected IWAppInfo CurrentAppInfo { get; set; }

        protected IWAppInfo SxsBundleInfo { get; set; }

        /// <summary>
        /// Path of the ISS answer file passed with /f1; empty until GetIssFiles runs.
        /// </summary>
        private string IssUninstFile { get; set; }

        /// <summary>
        /// Path passed with /f2, which WaitForExitAsync parses for the response result and then
        /// deletes.
        /// </summary>
        private string IssOutputFile { get; set; }

        /// <summary>
        /// Private, so instances come only from CreateInstance; a null manager throws
        /// ArgumentNullException.
        /// </summary>
        private WUninstallHandler(IWAppInfoManager uninstallManager)
        {
            WUninstallManager = uninstallManager ?? throw new ArgumentNullException(nameof(uninstallManager));
            ProcessHandler = WProcessHandler.CreateInstance();
            Status = EStatus.notStarted;
            _errorData = new StringBuilder();
            IssUninstFile = string.Empty;
            IssOutputFile = string.Empty;
        }
        /// <summary>
        /// Returns -101 when running apps could not be closed, -1 on any exception (including a
        /// missing ISS file, Guid or UninstallString), otherwise the result of UninstallAsync.
        /// </summary>
        public async Task<int> StartUninstallAsync(IProgress<ProgressReport> progress)
        {
            try
            {
                if (!WUninstallManager.RequestUninstall)
                {
                    WUninstallManager.RequestUninstall = true;
                }

                // Error text from an earlier run on this instance is dropped so events report only
                // this run.
                _errorData.Clear();

                CurrentAppInfo = WUninstallManager.GetCurrentProduct();
                SxsBundleInfo = WUninstallManager.GetCurrentBundle();
                // The log is named after the bundle when there is one, otherwise after the
                // product, unless the manager uses a custom log.
                if (!WUninstallManager.CustomLog)
                {
                    WLogger.LogFile = WConfigure.GetRepairUinstallLog(SxsBundleInfo ?? CurrentAppInfo, winstallstate.uninstall);
                }

                if (CurrentAppInfo == null)
                {
                    // sxs cleanup only
                    return await HandleNoSxSCleanupAsync(progress);
                }

                // CanUninstall has already set Status to canceled and raised UninstallCancelled.
                if (!CanUninstall())
                {
                    return -101;
                }

                var report = new ProgressReport
                {
                    Status = EStatus.started,
                };
                progress.Report(report);
                Status = EStatus.started;

                // The bundle falls back to the dependent package; it feeds the output log name and
                // the registry mark after a successful cleanup.
                if (SxsBundleInfo == null)
                {
                    SxsBundleInfo = WUninstallManager.GetDependentPackage(CurrentAppInfo);
                }

                WLogger.Info($"bundleAppInfo: {SxsBundleInfo?.BundleCachePath}");

                // Must follow the bundle lookup because the output log path is derived from
                // SxsBundleInfo.
                GetIssFiles();

                return await UninstallAsync(report, progress);
            }
            catch (Exception ex)
            {
                WLogger.Error(ex);
            }

            return -1;
        }

        /// <summary>
        /// Reports completed at 100 percent and then succeeded on the same report object, then runs
        /// cleanup in uninstall mode, which keeps _errorData and, with CurrentAppInfo null, passes
        /// no /loc argument.
        /// </summary>
        private async Task<int> HandleNoSxSCleanupAsync(IProgress<ProgressReport> progress)
        {
            var report = new ProgressReport
            {
                Status = EStatus.completed,
                PercentComplete = 100,
            };
            progress.Report(report);
            report.Status = EStatus.succeeded;
            progress.Report(report);

            WLogger.Info("SXS already uninstalled.");
            return await StartCleanupAsync(true, progress);
        }

        /// <summary>
        /// Standalone cleanup: passes false so errors are cleared and the cleanup log is chosen.
        /// </summary>
        public async Task<int> StartCleanupAsync(IProgress<ProgressReport> progress)
        {
            return await StartCleanupAsync(false, progress);
        }

        /// <summary>
        /// uninstall is true when chained after an uninstall; then the error text, product and log
        /// file of that run are kept as they are.
        /// </summary>
        private async Task<int> StartCleanupAsync(bool uninstall, IProgress<ProgressReport> progress)
        {
            try
            {
                if (!uninstall)
                {
                    _errorData.Clear();
                }

                // Only a standalone cleanup fetches the product; in uninstall mode a null product
                // stays null.
                if (!uninstall && CurrentAppInfo == null)
                {
                    CurrentAppInfo = WUninstallManager.GetCurrentProduct();
                }
                if (SxsBundleInfo == null)
                {
                    SxsBundleInfo = WUninstallManager.GetCurrentBundle();
                }

                if (!WUninstallManager.CustomLog && !uninstall)
                {
                    WLogger.LogFile = WConfigure.GetRepairUinstallLog(SxsBundleInfo ?? CurrentAppInfo, winstallstate.cleanup);
                }

                var report = new ProgressReport
                {
                    Status = EStatus.cleanStarted,
                };
                progress.Report(report);
                Status = EStatus.cleanStarted;

                // Returns the cleanup exit code, or -1 if it did not complete or start.
                return await PerformCleanupOlderBuildsAsync(uninstall, report, progress);
            }
            catch (Exception ex)
            {
                WLogger.Error(ex);
            }

            return -1;
        }

        /// <summary>
        /// The Guid and UninstallString checks sit outside the try, so their exceptions reach
        /// StartUninstallAsync's catch and return -1 without UninstallFailed. Only InstallShield
        /// products are handled; any other product falls through to -1.
        /// </summary>
        private async Task<int> UninstallAsync(ProgressReport report, IProgress<ProgressReport> progress)
        {
            if (string.IsNullOrEmpty(CurrentAppInfo.Guid))
            {
                throw new MissingMemberException(nameof(CurrentAppInfo), "Guid");
            }

            if (string.IsNullOrEmpty(CurrentAppInfo.UninstallString))
            {
                throw new MissingMemberException(nameof(CurrentAppInfo), "UninstallString");
            }
            try
            {
                if (CurrentAppInfo.IsInstallShield)
                {
                    var result = await UninstallInstallShieldAsync(report, progress);
                    // Only a result of 0 chains into cleanup, and the cleanup result then becomes
                    // the return value.
                    if (result == 0)
                    {
                        return await PerformCleanupOlderBuildsAsync(true, report, progress);
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                WLogger.Error(ex);
                Status = EStatus.failed;
                report.Status = Status;
                progress.Report(report);
                UninstallFailed?.Invoke(this, new ActionEventArgs(WLogger.LogFile, ex.StackTrace));
            }

            return -1;
        }

        private async Task<int> UninstallInstallShieldAsync(ProgressReport report, IProgress<ProgressReport> progress)
        {
            // Splits the uninstall string into the executable path and its existing parameters.
            var fileName = WUtility.GetFilePathAndParameters(CurrentAppInfo.UninstallString, out string parameters);
            // With the uninstaller gone, the product's uninstall key is removed and 0 is returned,
            // so UninstallAsync still proceeds to cleanup.
            if (!VelveMexFile.Exists(fileName))
            {
                WRegMgr.DeleteUninstallKey(CurrentAppInfo.Guid, false);
                return 0;
            }
            WLogger.Info($"Uninstall: \"{fileName}\" {parameters} /s /f1\"{IssUninstFile}\" /f2\"{IssOutputFile}\"");
            using (Process myProcess = new Process())
            {
                myProcess.StartInfo.FileName = fileName;
                // The existing parameters are followed by the InstallShield silent switch, the
                // answer file via /f1 and the result file via /f2.
                myProcess.StartInfo.Arguments = $" {parameters} /s /f1\"{IssUninstFile}\" /f2\"{IssOutputFile}\"";
                myProcess.StartInfo.ErrorDialog = false;
                myProcess.StartInfo.UseShellExecute = false;
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.StartInfo.RedirectStandardInput = true;
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.RedirectStandardError = true;
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.Verb = "runas";
                myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                var outputBuilder = new StringBuilder();
                var outputCloseEvent = new TaskCompletionSource<int>();
                // A null Data marks end of stream; completing the TaskCompletionSource lets the
                // WhenAll below finish only after all output has been read.
                DataReceivedEventHandler outputHandler = (s, e) =>
                {
                    try
                    {
                        if (e.Data == null)
                        {
                            outputCloseEvent.SetResult(0);
                        }
                        else
                        {
                            outputBuilder.AppendLine(e.Data);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are recorded and fault the stream task instead of escaping
                        // the event callback.
                        _errorData.AppendLine(ex.Message);
                        WLogger.Error(ex);
                        outputCloseEvent.TrySetException(ex);
                    }
                };
                myProcess.OutputDataReceived += outputHandler;
                var errorCloseEvent = new TaskCompletionSource<int>();
                DataReceivedEventHandler errorHandler = (s, e) =>
                {
                    try
                    {
                        if (e.Data == null)
                        {
                            errorCloseEvent.SetResult(0);
                        }
                        else
                        {
                            // Stderr goes into the shared _errorData, while stdout stays in the
                            // local builder.
                            _errorData.AppendLine(e.Data);
                        }
                    }
                    catch (Exception ex)
                    {
                        _errorData.AppendLine(ex.Message);
                        WLogger.Error(ex);
                        errorCloseEvent.TrySetException(ex);
                    }
                };
                myProcess.ErrorDataReceived += errorHandler;
                bool started;
                try
                {
                    // A start failure reports failed with ExitCode -1, which is what the method
                    // then returns.
                    started = myProcess.Start();
                    WLogger.Info($"Uninstall StartTime: {myProcess.StartTime}");
                }
                catch (Exception ex)
                {
                    WLogger.Error(ex);
                    Status = EStatus.failed;
                    report.Status = EStatus.failed;
                    report.PercentComplete = 0;
                    report.ExitCode = -1;
                    report.Output = ex.Message;
                    progress.Report(report);
                    started = false;
                }

                if (started)
                {
                    Task<int> waitForExit = null;
                    Task<int[]> processTask = null;

                    try
                    {
                        // Asynchronous reads must begin after Start; without them no end-of-stream
                        // events arrive and the wait can only end by timeout.
                        myProcess.BeginOutputReadLine();
                        myProcess.BeginErrorReadLine();
                        report.Status = EStatus.processing;
                        progress.Report(report);
                        Status = EStatus.processing;

                        // Runs on a pool thread, updating report.PercentComplete while the process
                        // or its children run.
                        waitForExit = WaitForExitAsync(myProcess, IssOutputFile, report, progress);
                        processTask = Task.WhenAll(waitForExit, outputCloseEvent.Task, errorCloseEvent.Task);

                        // The 20-minute limit covers the process, its children and both streams
                        // together.
                        if (await Task.WhenAny(processTask, Task.Delay(TimeSpan.FromMinutes(20))) == processTask)
                        {
                            WLogger.Info($"Uninstall EndTime: {myProcess.ExitTime}");
                            Status = EStatus.completed;
                            report.Status = EStatus.completed;
                            // ExitCode is set only on this path, so the method returns the process
                            // exit code on completion and -1 otherwise.
                            report.ExitCode = myProcess.ExitCode;
                            progress.Report(report);

                            // Exit code 0 and wait result 0 give succeeded at 100 percent; a wait
                            // result of -1 gives rebootRequired; anything else is failed. For
                            // example, exit code 0 with wait result 2 is reported failed, yet the
                            // method still returns 0 from report.ExitCode.
                            if (myProcess.ExitCode != 0 || waitForExit.Result != 0)
                            {
                                if (waitForExit.Result != -1)
                                {
                                    Status = EStatus.failed;
                                    report.Status = EStatus.failed;
                                    // Appends the text IssFileManager gives for this response
                                    // result, so it appears in both the report output and the
                                    // event.
                                    _errorData.Append(IssFileManager.GetRepairResponseString(waitForExit.Result));
                                    report.Output = $"{outputBuilder}{_errorData}";
                                    progress.Report(report);
                                    UninstallFailed?.Invoke(this, new ActionEventArgs(WLogger.LogFile, _errorData.Length > 0 ? _errorData.ToString() : $"{myProcess.ExitCode}"));
                                }
                                else
                                {
                                    Status = EStatus.rebootRequired;
                                    report.Status = Status;
                                    report.Output = $"{IssFileManager.GetRepairResponseString(waitForExit.Result)}{outputBuilder}{_errorData}";
                                    progress.Report(report);
                                }
                            }
                            else
                            {
                                Status = EStatus.succeeded;
                                report.Status = EStatus.succeeded;
                                report.PercentComplete = 100;
                                progress.Report(report);
                            }
                        }
                        else
                        {
                            // Timeout: logs exit time, wait state and exit code only where
                            // available, then marks failed and kills the process if still running;
                            // ExitCode stays unset, so -1 is returned.
                            WLogger.Error($"Uninstall ended unexpectedly. EndTime: {(myProcess.HasExited ? $"{myProcess.ExitTime}" : "running")}, waitResult: {(waitForExit.Status == TaskStatus.RanToCompletion ? $"{waitForExit.Result}" : $"{waitForExit.Status}")}, exitCode: {(myProcess.HasExited ? $"{myProcess.ExitCode}" : "running")}");
                            try
                            {
                                report.Status = EStatus.failed;
                                report.Output = "Time Out. Aborting Task";
                                progress.Report(report);
                                Status = EStatus.failed;
                                if (myProcess.HasExited)
                                {
                                    WLogger.Info("Repair process already exited.");
                                }
                                else
                                {
                                    myProcess.Kill();
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed kill adds its stack trace to the error text and raises
                                // UninstallFailed.
                                report.Output = ex.StackTrace;
                                progress.Report(report);
                                _errorData.Append(ex.StackTrace);
                                WLogger.Error(ex);
                                UninstallFailed?.Invoke(this, new ActionEventArgs(WLogger.LogFile, _errorData.Length > 0 ? _errorData.ToString() : $"{myProcess.ExitCode}"));
                            }
                        }
                    }
                    finally
                    {
                        outputCloseEvent.Task?.Dispose();
                        errorCloseEvent.Task?.Dispose();
                        waitForExit?.Dispose();
                        processTask?.Dispose();
                    }
                }

                // Handlers are detached whether or not the process started.
                myProcess.OutputDataReceived -= outputHandler;
                myProcess.ErrorDataReceived -= errorHandler;
                outputCloseEvent.Task?.Dispose();
                errorCloseEvent.Task?.Dispose();
            }

            return report.ExitCode ?? -1;
        }


        /// <summary>
        /// Throws InvalidOperationException when IssFileManager cannot supply the answer file;
        /// StartUninstallAsync catches it and returns -1.
        /// </summary>
        private void GetIssFiles()
        {
            if (!IssFileManager.GetUninstIssFile(CurrentAppInfo, out string Result))
            {
                throw new InvalidOperationException($"{Result} cannot be found. ");
            }

            IssUninstFile = Result;

            GetIssOutputFile();
        }

        private void GetIssOutputFile()
        {
            // Named after the bundle when there is one, otherwise after the product.
            IssOutputFile = WConfigure.GetISSOutputLog(SxsBundleInfo ?? CurrentAppInfo);

            // Removes any file at that path so WaitForExitAsync reads only this run's result.
            WUtility.DeleteFile(IssOutputFile);
        }
        /// <summary>
        /// Runs the cleanup executable. In uninstall mode with product name P the arguments are /x
        /// "P" /l "&lt;log&gt;" /uninstall /loc "&lt;install location&gt;"; otherwise /s /k "P" /l
        /// "&lt;log&gt;". The current log file is passed so both runs write to one log.
        /// </summary>
        private async Task<int> PerformCleanupOlderBuildsAsync(bool bUninstal, ProgressReport report, IProgress<ProgressReport> progress)
        {
            var execName = WUtility.GetCleanupExecutableFullName();

            var bUninstallCmd = bUninstal ? "/uninstall" : "";

            var cleanupCmdParams = bUninstal ? $"/x \"{WUninstallManager.ProductName}\"" : $" /s /k \"{WUninstallManager.ProductName}\"";

            // With no product left there is no install location to pass.
            var locationParam = bUninstal && CurrentAppInfo != null ? $"/loc \"{CurrentAppInfo.InstallLocation}\"" : "";
            WLogger.Info($"Cleanup: \"{execName}\" {cleanupCmdParams} /l \"{WLogger.LogFile}\" {bUninstallCmd} {locationParam}");

            using (Process cleanProcess = new Process())
            {
                cleanProcess.StartInfo.FileName = execName;
                cleanProcess.StartInfo.Arguments = $" {cleanupCmdParams} /l \"{WLogger.LogFile}\" {bUninstallCmd} {locationParam}";
                cleanProcess.StartInfo.ErrorDialog = false;
                cleanProcess.StartInfo.UseShellExecute = false;
                cleanProcess.StartInfo.CreateNoWindow = true;
                cleanProcess.StartInfo.RedirectStandardInput = true;
                cleanProcess.StartInfo.RedirectStandardOutput = true;
                cleanProcess.StartInfo.RedirectStandardError = true;
                cleanProcess.StartInfo.Verb = "runas";
                cleanProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                var outputBuilder = new StringBuilder();
                var outputCloseEvent = new TaskCompletionSource<int>();
                // Unlike the uninstall handlers these have no try/catch.
                cleanProcess.OutputDataReceived += (s, e) =>
                {
                    if (e.Data == null)
                    {
                        outputCloseEvent.SetResult(0);
                    }
                    else
                    {
                        outputBuilder.AppendLine(e.Data);
                    }
                };
                var errorCloseEvent = new TaskCompletionSource<int>();
                cleanProcess.ErrorDataReceived += (s, e) =>
                {
                    if (e.Data == null)
                    {
                        errorCloseEvent.SetResult(0);
                    }
                    else
                    {
                        // In chained mode these lines follow any error text left by the uninstall.
                        _errorData.AppendLine(e.Data);
                    }
                };
                bool started;
                try
                {
                    // Set again here because the chained path arrives from a succeeded uninstall
                    // without going through StartCleanupAsync.
                    Status = EStatus.cleanStarted;
                    report.Status = Status;
                    progress.Report(report);

                    started = cleanProcess.Start();
                    WLogger.Info($"Cleanup StartTime: {cleanProcess.StartTime}");
                }
                catch (Exception ex)
                {
                    WLogger.Error(ex);
                    Status = EStatus.cleanFailed;
                    report.Status = Status;
                    report.PercentComplete = 0;
                    report.ExitCode = -1;
                    report.Output = ex.Message;
                    progress.Report(report);
                    started = false;
                }

                if (started)
                {
                    Task<int> waitForExit = null;
                    Task<int[]> processTask = null;

                    try
                    {
                        cleanProcess.BeginOutputReadLine();
                        cleanProcess.BeginErrorReadLine();
                        report.Status = EStatus.cleanProcessing;
                        Status = report.Status;
                        progress.Report(report);

                        // No ISS log is read for cleanup, so a completed wait yields 0.
                        waitForExit = WaitForExitAsync(cleanProcess, "", report, progress);
                        processTask = Task.WhenAll(waitForExit, outputCloseEvent.Task, errorCloseEvent.Task);

                        // Process, children and both streams within 20 minutes, and a wait
                        // result of 0.
                        if (await Task.WhenAny(processTask, Task.Delay(TimeSpan.FromMinutes(20))) == processTask && waitForExit.Result == 0)
                        {
                            WLogger.Info($"Clean EndTime: {cleanProcess.ExitTime}");
                            Status = EStatus.cleanCompleted;
                            report.Status = Status;
                            report.ExitCode = cleanProcess.ExitCode;
                            progress.Report(report);

                            // With the wait result 0 in this branch, the outcome rests on the exit
                            // code; a nonzero code leads into the cleanFailed path below.
                            var succeeded = cleanProcess.ExitCode == 0 && waitForExit.Result == 0;

                            if (!succeeded)
                            {
                                WLogger.Error($"cleanup complete with error: exitcode: {cleanProcess.ExitCode}, waitResult: {waitForExit.Result}");
                                if (waitForExit.Result != -1)
                                {
                                    Status = EStatus.cleanFailed;
                                    report.Status = Status;
                                    report.Output = $"{outputBuilder}{_errorData}";
                                    progress.Report(report);
                                    CleanupFailed?.Invoke(this, new ActionEventArgs(WLogger.LogFile, _errorData.Length > 0 ? _errorData.ToString() : $"{cleanProcess.ExitCode}"));
                                }
                                else
                                {
                                    Status = EStatus.rebootRequired;
                                    report.Status = EStatus.rebootRequired;
                                    report.Output = $"{IssFileManager.GetRepairResponseString(waitForExit.Result)}{outputBuilder}{_errorData}";
                                    progress.Report(report);
                                }
                            }
                            else
                            {
                                WLogger.Info("cleanup successful!");
                                Status = EStatus.cleanSucceeded;
                                report.Status = Status;
                                report.PercentComplete = 100;
                                progress.Report(report);

                                WLogger.Info($"found bundleInfo: {SxsBundleInfo != null}");
                                if (SxsBundleInfo != null)
                                {
                                    // After a successful cleanup the bundle's uninstall key, built
                                    // from its Guid, is marked as cleaned up.
                                    WRegMgr.SetCleanedupKey($@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{SxsBundleInfo.Guid}");
                                }
                            }
                        }
                        else
                        {
                            // Reached on timeout; ExitCode stays unset, so -1 is returned.
                            try
                            {
                                WLogger.Error($"Cleanup ended unexpectedly. EndTime: {(cleanProcess.HasExited ? $"{cleanProcess.ExitTime}" : "running")}, waitResult: {(waitForExit.Status == TaskStatus.RanToCompletion ? $"{waitForExit.Result}" : $"{waitForExit.Status}")}, exitCode: {(cleanProcess.HasExited ? $"{cleanProcess.ExitCode}" : "running")}");
                                Status = EStatus.cleanFailed;
                                report.Status = Status;
                                report.Output = "Time Out. Aborting Task";
                                progress.Report(report);
                                if (cleanProcess.HasExited)
                                {
                                    WLogger.Info("Repair process already exited.");
                                }
                                else
                                {
                                    cleanProcess.Kill();
                                }
                            }
                            catch (Exception ex)
                            {
                                report.Output = ex.StackTrace;
                                progress.Report(report);
                                _errorData.Append(ex.StackTrace);
                                WLogger.Error(ex);
                                // A failed kill raises CleanupFailed with the collected error
                                // text.
                                CleanupFailed?.Invoke(this, new ActionEventArgs(WLogger.LogFile, _errorData.Length > 0 ? _errorData.ToString() : $"{cleanProcess.ExitCode}"));
                            }
                        }
                    }
                    finally
                    {
                        outputCloseEvent.Task?.Dispose();
                        errorCloseEvent.Task?.Dispose();
                        waitForExit?.Dispose();
                        processTask?.Dispose();
                    }
                }
            }

            return report.ExitCode ?? -1;
        }

        /// <summary>
        /// Polls rather than waiting, so it can also wait for child processes and drive the
        /// progress bar. Each pass sleeps 50 ms and advances the percentage by one: passes 1 to 99
        /// report 1 to 99, the 100th resets to 30 and sleeps 101 ms, and later wraps sleep 102, 103
        /// ms and so on while it cycles 30 to 99.
        /// </summary>
        private static Task<int> WaitForExitAsync(Process myProcess, string outputLog, ProgressReport report, IProgress<ProgressReport> progress)
        {
            return Task.Run(() =>
            {
                var percentComplete = 0;
                var additionalDelay = 0;
                // Continues while the process is alive or WProcessManager reports a running child
                // of its Id, so an uninstaller that hands off to a child is still waited for.
                while (!myProcess.HasExited || WProcessManager.AnyChildProcessRunning(myProcess.Id))
                {
                    var delay = 50;
                    if (percentComplete++ >= 99)
                    {
                        percentComplete = 30;
                        additionalDelay++;
                        delay = 100 + additionalDelay;
                    }

                    report.PercentComplete = percentComplete;
                    progress.Report(report);
                    Thread.Sleep(delay);
                }

                // An empty log path gives 0 without parsing; otherwise the ISS result file is
                // parsed and then deleted.
                var result = string.IsNullOrEmpty(outputLog) ? 0 : IssFileManager.GetResponseResult(outputLog);
                WUtility.DeleteFile(outputLog);

                // A parsed result of -1 is returned as 3010; any other value passes through
                // unchanged.
                return result != -1 ? result : 3010;
            });
        }

        /// <summary>
        /// Drops the manager, process handler and app info, leaving Status as it was; other members
        /// need these references afterwards.
        /// </summary>
        public void Release()
        {
            CurrentAppInfo = null;
            SxsBundleInfo = null;
            ProcessHandler = null;
            WUninstallManager = null;
            _errorData.Clear();
        }

        /// <summary>
        /// Asks the process handler to close running instances of the product by name; on failure
        /// sets canceled and raises UninstallCancelled.
        /// </summary>
        public bool CanUninstall()
        {
            if (ProcessHandler.CloseAnyRunningApp(WUninstallManager.ProductName))
            {
                Status = EStatus.canUninstall;
                WLogger.Info($"Status: {Status}");
                return true;
            }

            Status = EStatus.canceled;
            WLogger.Info($"Status: {Status}");
            UninstallCancelled?.Invoke(this, new EventArgs());

            return false;
        }

        /// <summary>
        /// Factory delegate that is the only way to build the handler, since the constructor is
        /// private.
        /// </summary>
        public static Func<IWAppInfoManager, IWUninstallHandler> CreateInstance { get; } = (IWAppInfoManager uninstallManager) =>
        {
            return new WUninstallHandler(uninstallManager);
        };
    }
}
