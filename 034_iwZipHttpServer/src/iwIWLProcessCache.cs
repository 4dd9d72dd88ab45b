using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using weldaVo.Utilities;

namespace iwZipHttpServer
{
    /// <summary>
    /// Keeps the process started for each iwl string. It also hands out cookies that map to that
    /// process's PID.
    /// </summary>
    public class iwIWLProcessCache : IIWLProcessCache
    {
        /// <summary>
        /// Cache of the nice URL to the running process associated with it
        /// </summary>
        private readonly ProcessCache cache = new ProcessCache();
        private readonly ProcessIDCache processIDCache = new ProcessIDCache();

        /// <summary>
        /// Starts a process if it doesn't have already
        /// </summary>
        public string Start(string iwl)
        {
            Log.TraceEnter("iwl=" + iwl);

            Process process = null;
            string cookie = string.Empty;

            // Starts a process if one isn't already running and cache it
            if (!ContainsRunningProcess(iwl))
            {
                // Runs when nothing was started for this iwl in the last 10 seconds, or when that
                // process has exited.
                process = StartProcess(iwl);

                // ProcessCache.Add throws on an existing key, so the stale entry is removed first.
                if (cache.ContainsKey(iwl))
                {
                    cache.Remove(iwl);
                }

                // A failed start is cached as null, which blocks new attempts for this iwl for 10
                // seconds.
                cache.Add(iwl, process);

                // A cookie exists only for a started process. A failed start, or a launch skipped
                // because of a recent one, returns an empty string.
                if (process != null)
                {
                    cookie = processIDCache.Add(process.Id);
                }
            }

            // Housekeeping code to remove closed processes from the cache
            FlushExpiredProcesses();

            Log.TraceExit("cookie=" + cookie);
            return cookie;
        }

        private Process StartProcess(string iwl)
        {
            Process process = null;
            ProcessStartInfo processInfo = GetIWLStartInfo(iwl);

            try
            {
                // Start the actual process for the iwl to handle. Try explicitly calling the iWorkspace client instead of letting Windows deal with it.
                if (processInfo != null)
                {
                    process = Process.Start(processInfo);
                }
                else
                {
                    // Without a usable registry command, the iwl string is handed to the shell to
                    // resolve its handler.
                    process = Process.Start(iwl);
                }
            }
            catch (Exception processStartEx)
            {
                // Start failures are logged and give null rather than propagating.
                Log.Error(processStartEx.Message, processStartEx);
            }

            return process;
        }

        private ProcessStartInfo GetIWLStartInfo(string iwl)
        {
            ProcessStartInfo processInfo = null;

            string iwlOpenCommand = GetIWLShellOpenCommand();
            if (iwlOpenCommand != null)
            {
                // Splits the registered command at its first '/': "C:\x\client.exe /o %1" gives
                // exe "C:\x\client.exe" and arguments "/o %1". A command without '/' gives null
                // and the shell fallback.
                int slashPos = iwlOpenCommand.IndexOf('/');
                if (slashPos > -1)
                {
                    string commandExe = iwlOpenCommand.Substring(0, slashPos).Trim();
                    string cmd = iwlOpenCommand.Substring(slashPos, iwlOpenCommand.Length - slashPos);
                    // Double quotes in the iwl become %22, so they cannot end a quoted argument in
                    // the command template.
                    cmd = cmd.Replace("%1", iwl?.Replace("\"", "%22"));
                    processInfo = new ProcessStartInfo(commandExe, cmd);
                    // Starts the executable directly, without a shell lookup.
                    processInfo.UseShellExecute = false;
                }
            }

            return processInfo;
        }

        private string GetIWLShellOpenCommand()
        {
            return RegistryHandler.GetStringValue(Microsoft.Win32.Registry.ClassesRoot, @"iwl\shell\open\command", null);
        }

        /// <summary>
        /// An entry counts as running only within 10 seconds of its launch. After that a new launch
        /// happens even if the old process is still alive. A null entry likewise blocks for 10
        /// seconds only.
        /// </summary>
        private bool ContainsRunningProcess(string iwl)
        {
            bool bContainsRunningProcess = false;

            if (cache.ContainsKey(iwl))
            {
                Process process = cache.Item(iwl);

                if (process != null)
                {
                    bContainsRunningProcess = (!process.HasExited && !IsExpired(iwl));
                }
                else
                {
                    bContainsRunningProcess = !IsExpired(iwl);
                }
            }

            return bContainsRunningProcess;
        }

        private bool IsExpired(string iwl)
        {
            // A missing entry counts as expired.
            bool bIsExpired = true;

            // If the process was launched in the last 10 seconds it is not expired
            // Reason for this chunk of code is that in a custom channel when we launch iw via the WURLHelper class ('Launch iW' option in custom channel doc menu),
            // if it detects a handled call its launching the URL using WShellExecute class which uses ProcessStart.Start for this and this call has a shared ExecutionContext for 
            // all processes it launches (due to MS doing this as a code optimization). So when we try to check if a process has exited it always returns true because it turns out that 
            // the process it got a handle of has exited, but it hasn't and we launch custom channel web pages only using process.start if a handled call is detected. 
            // This has been fixed in .NET 4.5 (Dec 14 2017 fix), but the fix is hidden and we fix this D5177 we need to update the .NET framework to 4.5+ and hope an implementation detail doesn't change underneath us
            if (cache.ContainsKey(iwl))
            {
                bIsExpired = (DateTime.Now - cache.GetTime(iwl)).TotalSeconds > 10;
            }

            return bIsExpired;
        }

        private void FlushExpiredProcesses()
        {
            try
            {
                // Keys are collected first because removing from a Dictionary while enumerating it
                // throws.
                List<string> processesToRemoveFromCache = new List<string>();

                foreach (KeyValuePair<string, Process> processNode in cache)
                {
                    Process process = processNode.Value;
                    // Live processes stay cached however old they are; null entries go after 10
                    // seconds.
                    if (process != null ? process.HasExited : IsExpired(processNode.Key))
                    {
                        processesToRemoveFromCache.Add(processNode.Key);
                    }
                }

                foreach (string nodeToRemove in processesToRemoveFromCache)
                {
                    Remove(nodeToRemove);
                }
            }
            catch
            {
            }
        }

        private void Remove(string iwl)
        {
            Process process = cache.Item(iwl);

            try
            {
                cache.Remove(iwl);

                if (process != null)
                {
                    // Disposing releases the Process handle only; the process itself keeps
                    // running.
                    process.Dispose();
                }

                process = null;
            }
            catch
            {
            }
        }

        public bool IsProcessRunning(string cookie)
        {
            Process process = null;
            int PID;

            // Unknown cookies and cookies older than 10 minutes give false. GetProcessById throws
            // for a PID no longer in use, which also gives false.
            if (processIDCache.TryGetValue(cookie, out PID))
            {
                try
                {
                    process = Process.GetProcessById(PID);
                }
                catch
                {
                }
            }
            return (process?.HasExited == false);
        }

        public bool ContainsProcess(string cookie)
        {
            return processIDCache.ContainsKey(cookie);
        }

        /// <summary>
        /// Dictionary of nice URLs with corresponding running process
        /// </summary>
        public class ProcessCache : IEnumerable
        {
            /// <summary>
            /// Both dictionaries share the same keys; Add and Remove always update both.
            /// </summary>
            private readonly Dictionary<string, Process> cache = new Dictionary<string, Process>();
            private readonly Dictionary<string, DateTime> timestamps = new Dictionary<string, DateTime>();

            public void Add(string iwl, Process p)
            {
                cache.Add(iwl, p);
                timestamps.Add(iwl, DateTime.Now);
            }

            public void Remove(string iwl)
            {
                cache.Remove(iwl);
                timestamps.Remove(iwl);
            }

            public Process Item(string iwl)
            {
                Process process;
                cache.TryGetValue(iwl, out process);
                return process;
            }

            public DateTime GetTime(string iwl)
            {
                DateTime timestamp;
                timestamps.TryGetValue(iwl, out timestamp);
                return timestamp;
            }

            public bool ContainsKey(string iwl)
            {
                return cache.ContainsKey(iwl);
            }

            /// <summary>
            /// Yields boxed KeyValuePair&lt;string, Process&gt; entries, which the foreach in
            /// FlushExpiredProcesses unboxes.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                return ((IEnumerable)cache).GetEnumerator();
            }
        }

        public class ProcessIDCache
        {
            private readonly Dictionary<string, int> processIDs = new Dictionary<string, int>();
            /// <summary>
            /// Holds the time of Add, not an expiry time; a cookie expires 10 minutes after it.
            /// </summary>
            private readonly Dictionary<string, DateTime> expireTimes = new Dictionary<string, DateTime>();

            private const int EXPIRATION_TIME_MINUTES = 10;

            public string Add(int id)
            {
                string cookie = GetUniqueRandomString();
                processIDs.Add(cookie, id);
                expireTimes.Add(cookie, DateTime.Now);

                // Expired cookies are purged lazily here and on every lookup; no timer does it.
                DeleteExpiredCookies();
                return cookie;
            }

            /// <summary>
            /// Loops until the candidate differs from every live cookie. ContainsKey purges expired
            /// ones first, so their strings can be reused.
            /// </summary>
            private string GetUniqueRandomString()
            {
                string random;

                do
                {
                    random = Guid.NewGuid().ToString().Replace(@"-", string.Empty).Substring(1, EXPIRATION_TIME_MINUTES);
                }
                while (ContainsKey(random));

                return random;
            }

            public bool ContainsKey(string cookie)
            {
                DeleteExpiredCookies();
                return processIDs.ContainsKey(cookie);
            }

            public bool TryGetValue(string cookie, out int value)
            {
                DeleteExpiredCookies();
                return processIDs.TryGetValue(cookie, out value);
            }

            private void DeleteExpiredCookies()
            {
                List<string> expiredCookies = new List<string>();

                foreach (KeyValuePair<string, DateTime> processIDNode in expireTimes)
                {
                    DateTime timestamp = processIDNode.Value;

                    // If it is expired, add it to the list to delete
                    if ((DateTime.Now - timestamp).TotalMinutes > EXPIRATION_TIME_MINUTES)
                    {
                        expiredCookies.Add(processIDNode.Key);
                    }
                }

                foreach (string nodeToRemove in expiredCookies)
                {
                    Remove(nodeToRemove);
                }
            }


            private void Remove(string cookie)
            {
                try
                {
                    processIDs.Remove(cookie);
                    expireTimes.Remove(cookie);
                }
                catch
                {
                }
            }
        }
    }
}
