/*
 * Watches one registry key and its subtree on a background thread, and raises RegChanged when a
 * text snapshot of the subtree differs from the last one. Start takes the baseline on the calling
 * thread and then starts the thread. Each loop reopens the key, arms a Windows change notification
 * or else falls back to a one-second timeout, and compares a fresh snapshot. Stop signals the stop
 * event, which the loop waits on alongside the change event, and clears the thread so Start can
 * run again.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Raises RegChanged when a value or subkey under a registry key changes. On Windows the
    /// thread waits on RegNotifyChangeKeyValue; elsewhere (Mono's registry) it compares a snapshot
    /// of the key once a second.
    /// </summary>
    public class RegistryMonitor : IDisposable
    {
        private const int PollMilliseconds = 1000;
        private readonly RegistryHive _hive;
        private readonly string _key;
        private ManualResetEvent _stop;
        private Thread _thread;

        public RegistryMonitor(RegistryHive hive, string key)
        {
            _hive = hive;
            _key = key;
        }

        public event EventHandler RegChanged;

        public void Start()
        {
            if (_thread != null)
            {
                return;
            }
            _stop = new ManualResetEvent(false);
            // The baseline is taken before the thread exists, so the first event reflects only a
            // change made after Start.
            string first = Snapshot();
            _thread = new Thread(() => Monitor(first)) { IsBackground = true, Name = "RegistryMonitor " + _key };
            _thread.Start();
        }

        public void Stop()
        {
            if (_thread == null)
            {
                return;
            }
            _stop.Set();
            // The join is bounded to two seconds; because the thread is a background thread, one
            // still running does not keep the process alive.
            _thread.Join(2 * PollMilliseconds);
            _thread = null;
        }

        public void Dispose() => Stop();

        private void Monitor(string last)
        {
            using (var changed = new AutoResetEvent(false))
            {
                while (true)
                {
                    // The key stays open while waiting: closing it ends the notification.
                    using (RegistryKey root = RegistryKey.OpenBaseKey(_hive, RegistryView.Default))
                    using (RegistryKey key = root.OpenSubKey(_key, false))
                    {
                        // A missing key cannot be watched, so the loop polls each second until it
                        // appears.
                        bool notifying = key != null && Notify(key, changed);
                        // WaitAny returns 0 for the stop event, 1 for a change and WaitTimeout
                        // when polling times out; anything but 0 goes on to the snapshot.
                        if (WaitHandle.WaitAny(new WaitHandle[] { _stop, changed }, notifying ? Timeout.Infinite : PollMilliseconds) == 0)
                        {
                            return;
                        }
                    }
                    string now = Snapshot();
                    // A notification can fire on a write that stores the same value, so only a
                    // differing snapshot raises the event.
                    if (now != last)
                    {
                        last = now;
                        try
                        {
                            // The event runs on the monitor thread, and a handler's exception is
                            // logged so the watch keeps going.
                            RegChanged?.Invoke(this, EventArgs.Empty);
                        }
                        catch (Exception ex)
                        {
                            Log.PublishException(ExceptionType.Error, ex, "RegistryMonitor " + _key);
                        }
                    }
                }
            }
        }

        /// <summary>Asks Windows to signal the event on the next change; false where it cannot.</summary>
        private static bool Notify(RegistryKey key, AutoResetEvent changed)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return false;
            }
            try
            {
                // Asynchronous registration returns at once. The event is signalled on the next
                // name or value change anywhere in the subtree, and the registration lasts only
                // while this key handle is open, which is why each loop re-arms it.
                return RegNotifyChangeKeyValue(key.Handle.DangerousGetHandle(), true, 0x1 | 0x4 /* NAME | LAST_SET */,
                    changed.SafeWaitHandle.DangerousGetHandle(), true) == 0;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is NotImplementedException)
            {
                return false;
            }
        }

        private string Snapshot()
        {
            var text = new StringBuilder();
            try
            {
                using (RegistryKey root = RegistryKey.OpenBaseKey(_hive, RegistryView.Default))
                using (RegistryKey key = root.OpenSubKey(_key, false))
                {
                    Append(key, text);
                }
            }
            catch (Exception ex)
            {
                // A failed read yields the exception type name, so a key turning unreadable, or
                // readable again, also counts as a change.
                text.Append(ex.GetType().Name);
            }
            return text.ToString();
        }

        private static void Append(RegistryKey key, StringBuilder text)
        {
            if (key == null)
            {
                return;
            }
            foreach (string name in key.GetValueNames())
            {
                object value = key.GetValue(name);
                // Binary values are written as Base64 because a byte array would otherwise print
                // only its type name and hide edits.
                text.Append(name).Append('=').Append(value is byte[] bytes ? Convert.ToBase64String(bytes) : value).Append(';');
            }
            foreach (string name in key.GetSubKeyNames())
            {
                // Subkeys are nested in brackets, depth first: value A=1 plus subkey S holding B=x
                // gives "A=1;[S]B=x;".
                text.Append('[').Append(name).Append(']');
                using (RegistryKey sub = key.OpenSubKey(name, false))
                {
                    Append(sub, text);
                }
            }
        }

        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool watchSubtree, int notifyFilter, IntPtr hEvent, bool asynchronous);
    }
}
