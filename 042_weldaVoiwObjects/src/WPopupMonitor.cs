using System;
using System.Diagnostics;
using System.Threading;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Watches the windows a command pops up while it runs (from Start to Stop): each new main
    /// window of the process is brought to the front, since the link programs run in the
    /// background and a background process's windows would stay behind others. Where the
    /// process has no windows of its own (Mono), nothing is brought forward.
    /// </summary>
    public class WPopupMonitor : IfWPopupMonitor
    {
        private const int Interval = 500;
        private Timer _timer;
        private IntPtr _last = IntPtr.Zero;

        public static IfWPopupMonitor CreateInstance() => new WPopupMonitor();

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => BringForward(), null, 0, Interval);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public void Dispose() => Stop();

        private void BringForward()
        {
            try
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    IntPtr window = process.MainWindowHandle;
                    if (window != IntPtr.Zero && window != _last)
                    {
                        _last = window;
                        VelveMexNativeMethods.SetForegroundWindow(window);
                    }
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is NotSupportedException)
            {
            }
        }
    }
}
