/*
 * Watches messages delivered to window procedures through a WH_CALLWNDPROC hook. When a window is
 * activated, it waits a short delay and sends WM_CLOSE to that window if
 * MiscUtils.IsBlockingDialog reports it as a blocking dialog. The hook callback only records the
 * handle and restarts a Forms timer; the check and the close happen later in Timer_Tick.
 * StaticMethods holds the native window calls as settable delegates so they can be swapped out.
 */
using System;
using System.Runtime.InteropServices;
using Com.weldaVo.WorkOfficeAddIn;
using weldaVo.Utilities;
using System.Windows.Forms;

namespace Com.weldaVo.WorkOfficeAddIn {  
public class CloseWordNotificationHook : IDisposable
	{
		private WindowsHook _hook;
		private System.Windows.Forms.Timer _timer;


		private const int WH_CALLWNDPROC = 4;
		private const uint WM_CLOSE = 0x0010;
		private const int WM_ACTIVATE = 0x0006;
        private const int DialogCloseDelayMs = 100;

        public CloseWordNotificationHook()
		{
            // The timer fires 100 ms after its last restart, and Timer_Tick stops it, so each
            // burst of activations leads to at most one check.
            _timer = new Timer { Interval = DialogCloseDelayMs };
            _timer.Tick += Timer_Tick;

            _hook = new WindowsHook(WH_CALLWNDPROC, new HookProc((nCode, wParam, lParam) =>
            {
                try
                {
                    // Per the hook contract, negative nCode values must be passed on without any
                    // processing.
                    if (nCode >= 0)
                    {
                        var data = Marshal.PtrToStructure<CWPSTRUCT>(lParam);
                        if (data.message == WM_ACTIVATE && TryCloseWordNotificationOnCloseDialog(data.hwnd))
                        {
                            Log.Debug("Dialog close message sent by hook callback");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Hook proc error", ex);
                }
                // The chain is continued even after an exception is logged; while _hook is null
                // the callback returns 0 instead.
                return _hook?.CallNext(nCode, wParam, lParam) ?? 0;
            }));
        }

        /// <summary>
        /// The field order mirrors the native CWPSTRUCT layout that lParam points to, so
        /// PtrToStructure reads it correctly.
        /// </summary>
        private struct CWPSTRUCT
        {
            public IntPtr lparam;
            public IntPtr wparam;
            public int message;
            public IntPtr hwnd;
        }

        private bool TryCloseWordNotificationOnCloseDialog(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero)
                return false;

            // Restarting keeps only the latest handle: if window A and then window B are activated
            // 50 ms apart, only B is checked.
            _timer.Stop();
            _timer.Tag = hWnd;
            _timer.Start();

            return true;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            // Tag is null until the first activation, and the type pattern skips that case.
            if (_timer.Tag is IntPtr hWnd 
                && MiscUtils.IsBlockingDialog(hWnd))
            {
                Log.Debug("Send message to close the dialog");
                // SendMessage returns only after the target window procedure has handled WM_CLOSE.
                StaticMethods.SendMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        // protected virtual method for inheritance
		protected virtual void Dispose(bool e)
		{
            _timer?.Dispose();
            // The fields are nulled so that a second Dispose call does nothing.
            _timer = null;
            _hook?.Dispose();
            _hook = null;
        }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

    internal static class StaticMethods
    {
        /// <summary>
        /// Each delegate defaults to the matching NativeMethods call but can be reassigned, and
        /// every caller going through StaticMethods then gets the replacement.
        /// </summary>
        internal static Func<IntPtr, int> GetWindowTextLength { get; set; } = (IntPtr hWnd) =>
        {
            return NativeMethods.GetWindowTextLength(hWnd);
        };

        internal static Func<IntPtr, System.Text.StringBuilder, int, int> GetWindowText { get; set; } = (IntPtr hWnd, System.Text.StringBuilder sb, int length) =>
        {
            return NativeMethods.GetWindowText(hWnd, sb, length);
        };

        internal static Func<IntPtr, System.Text.StringBuilder, int, int> GetClassName { get; set; } = (IntPtr hWnd, System.Text.StringBuilder sb, int length) =>
        {
            return NativeMethods.GetClassName(hWnd, sb, length);
        };

        internal static Func<IntPtr, IntPtr, string, string, IntPtr> FindWindowEx { get; set; } = (IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow) =>
        {
            return NativeMethods.FindWindowEx(hwndParent, hwndChildAfter, lpszClass, lpszWindow);
        };

        internal static Func<IntPtr, uint, IntPtr, IntPtr, IntPtr> SendMessage { get; set; } = (IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam) =>
        {
            return NativeMethods.SendMessage(hWnd, Msg, wParam, lParam);
        };
    }
}
