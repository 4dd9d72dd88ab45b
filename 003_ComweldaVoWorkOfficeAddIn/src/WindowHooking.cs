/*
 * Brings the Office window back to the foreground after a window on the hooked thread receives
 * WM_ACTIVATE, unless a known add-in dialog or a blocking dialog is showing. SetHook stores the
 * Office application object and, once, installs a WH_CALLWNDPROC hook on the calling thread plus a
 * 500 ms WinForms timer. Every WM_ACTIVATE the hook sees restarts the timer when the foreground
 * window belongs to the Office process, and the timer tick does the actual bring-to-front.
 * ReleaseHook disposes both, so a later SetHook can create them again. WindowsHook wraps
 * registration, chaining and removal of a Win32 hook handle.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Common.Properties;
using weldaVo.iwMenu;
using IWWork.WeldaVo.Core.Common;
using Com.weldaVo.WorkOfficeAddIn.Patcher;


namespace Com.weldaVo.WorkOfficeAddIn
{
    public static class WindowHooking
    {
        /// <summary>
        /// Win32 codes for WM_ACTIVATE and for WH_CALLWNDPROC, the hook that sees messages sent to
        /// windows on a thread before they are handled.
        /// </summary>
        private const int WM_ACTIVATE = 0x0006;
        private const int WH_CALLWNDPROC = 4;

        /// <summary>
        /// Shared state set by SetHook and cleared by ReleaseHook; the hook and timer exist only
        /// while _timer is non-null.
        /// </summary>
        private static object _oApp;
        private static System.Windows.Forms.Timer _timer;
        private static WindowsHook _hook;

        /// <summary>
        /// Lets the catch below also receive corrupted-state exceptions on runtimes that honour
        /// this attribute.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static bool TryBringOfficeWindowToFront(IntPtr hWnd)
        {
            if (_oApp == null || hWnd == IntPtr.Zero)
            {
                return false;
            }

            try
            {
                BaseOfficeAppPatcher.GetActiveWindowInfo(out string osActiveCaption, out int activeProcessId);
                // An empty caption means no foreground window information, so nothing is
                // scheduled.
                if (!string.IsNullOrEmpty(osActiveCaption))
                {
                    string officeApplication = BaseOfficeAppPatcher.GetOfficeProcessName(_oApp);

                    // Matches the foreground process id against running processes with the Office
                    // application's process name, so windows of other programs are ignored.
                    var process = System.Diagnostics.Process.GetProcessesByName(officeApplication)
                                                            .FirstOrDefault(p => p.Id == activeProcessId);

                    // Is the active window of this Office process and not one of the known dialogs?
                    if (process != null && !Array.Exists(_captionsToCheck, caption => osActiveCaption.Contains(caption)) && _timer != null)
                    {
                        // Stop then Start restarts the 500 ms countdown, so a burst of activations
                        // leads to a single bring-to-front after the last one.
                        _timer?.Stop();

                        // Is the application name of the current Office application?
                        if (_applications.Contains(officeApplication, StringComparer.OrdinalIgnoreCase))
                        {
                            // Tag 0 is still an int, so the tick also runs for applications not in
                            // the list, checking process 0 for blocking dialogs.
                            _timer.Tag = activeProcessId;
                        }
                        else
                        {
                            _timer.Tag = 0;
                        }

                        // Start timer and bring Office to front if no other application became
                        // activated from Office app
                        _timer?.Start();

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _ = WProdCloudLog.PublishException(ExceptionType.Error, ex, "WindowHooking::TryBringOfficeWindowToFront");
            }
            return false;
        }

        /// <summary>
        /// Runs on the UI thread through the WinForms timer and fires once per restart because it
        /// stops itself first.
        /// </summary>
        private static void Timer_Tick(object? sender, EventArgs e)
        {
            _timer.Stop();

            if (_timer.Tag is int processId)
            {
                if (!MiscUtils.IsBlockingDialogOpen(processId))
                {
                    BaseOfficeAppPatcher.BringOfficeWindowToFront(_oApp, _captionsToCheck);
                }
                else
                {
                    Log.Debug("Cannot bring to front, blocking dialog is open");
                }
            }
        }

        /// <summary>
        /// Localized captions of the add-in's own dialogs; a foreground caption containing any of
        /// them is left alone, and the list is also passed to BringOfficeWindowToFront.
        /// </summary>
        private static readonly string[] _captionsToCheck =
        [ 
            LocalizableResources.TRY_THE_NEW_INTERFACE,
            LocalizableResources.ADVANCED_SEARCH_ADVANCED_SEARCH,
            LocalizableResources.NEW_DOCUMENT_PROPERTIES,
            LocalizableResources.VIEW_LOCATIONS,
            LocalizableResources.ADD_REMOVE_COL_ADD_EDIT_COLUMNS,
            LocalizableResources.TOOLBAR_NEW_FOLDER,
            LocalizableResources.ADD_USER_VIEW,
            LocalizableResources.ADVANCED_SEARCH_SELECT_VALUES,
            LocalizableResources._WELDAVO_NORMAL,
            LocalizableResources.GROUP_USER_LIST_TITLE,
            LocalizableResources.IDS_SELECT_FILE,
            LocalizableResources.IDS_SAVE_DIALOG_TITLE,
            LocalizableResources.IDS_TITLE_NEWVERSION,
            LocalizableResources.IDS_TITLE_SELECT_FILE,
            LocalizableResources.S_OPEN,
            LocalizableResources.NFP_SearchTips_Title //23475285: NRT - Search tips pop up overlaps with Close filter and doesn't move with the dialog box
        ];
      
        /// <summary>
        /// Process names of Word, Excel and PowerPoint.
        /// </summary>
        private static readonly string[] _applications = ["WINWORD", "EXCEL", "POWERPNT"];

        /// <summary>
        /// Updates the application object on every call but installs the hook and timer only when
        /// none exist; the hook is bound to the calling thread.
        /// </summary>
        public static Action<object> SetHook { get; set; } = (object oApp) =>
        {
            _oApp = oApp;

            if (_timer != null)
            {
                return;
            }
            _hook = new WindowsHook(WH_CALLWNDPROC, (int nCode, IntPtr wParam, IntPtr lParam) =>
            {
                try
                {
                    // Negative codes must be passed on unprocessed, as the hook contract requires.
                    if (nCode >= 0)
                    {
                        var cwp = Marshal.PtrToStructure<CWPSTRUCT>(lParam);
                        if (cwp.message == WM_ACTIVATE && TryBringOfficeWindowToFront(cwp.hwnd))
                        {
                            Log.Debug("Set window to front");
                        }
                    }
                }
                catch(Exception e)
                {
                    Log.Error("Hook proc error", e);
                }
                // Every message is chained to the next hook; 0 is returned only if the hook has
                // already been released.
                return _hook?.CallNext(nCode, wParam, lParam) ?? 0;
            });

            // Initialize the timer
            _timer = new System.Windows.Forms.Timer { Interval = 500 };
            _timer.Tick += Timer_Tick;
        };

        /// <summary>
        /// Disposes the timer and unhooks; clearing _timer lets SetHook build fresh ones.
        /// </summary>
        public static Action ReleaseHook { get; set; } = () =>
        {
            _oApp = null;

            _timer?.Dispose();
            _timer = null;

            _hook?.Dispose();
            _hook = null;
        };

        // WPARAM is WORD -> generated as IntPtr
        // LPARAM points to a CWPSTRUCT structure that contains details about the message 
        // https://learn.microsoft.com/en-us/windows/win32/api/winuser/ns-winuser-cwpstruct?redirectedfrom=MSDN
        [StructLayout(LayoutKind.Sequential)]
        private struct CWPSTRUCT
        {
            /// <summary>
            /// Field order follows the native struct, so PtrToStructure reads the message and
            /// target window at the right offsets.
            /// </summary>
            public nint lparam;
            public nint wparam;
            public int message;
            public nint hwnd;
        }
    }


    public class WindowsHook : IDisposable
    {
        /// <summary>
        /// Holding the delegate in a field keeps it from being garbage collected while Windows
        /// still calls it.
        /// </summary>
        private readonly HookProc _hookProc;
        private readonly int _hookType;
        private readonly uint _threadId;

        public bool IsRegistered => _hookHandle != IntPtr.Zero;

        private IntPtr _hookHandle = IntPtr.Zero;

        public WindowsHook(int hookType, HookProc hookProc, uint threadId)
        {
            _hookType = hookType;
            _hookProc = hookProc ?? throw new ArgumentNullException(nameof(hookProc));
            // Thread id 0 means the calling thread, so the hook only sees messages for windows on
            // that thread.
            _threadId = threadId == 0 ? StaticMethods.GetCurrentThreadId() : threadId;
            // Registers immediately; a failed registration only logs, leaving IsRegistered false.
            Register();
        }

        public WindowsHook(int hookType, HookProc hookProc) : this(hookType, hookProc, 0)
        {
        }

        /// <summary>
        /// Idempotent, because a second call keeps the existing handle; on failure the Win32 error
        /// is logged and false is returned.
        /// </summary>
        public bool Register()
        {
            if (IsRegistered)
            {
                Log.Warn("Hook is already registered");
                return true;
            }
            _hookHandle = StaticMethods.SetWindowsHookEx(_hookType, _hookProc, IntPtr.Zero, _threadId);
            if (_hookHandle == IntPtr.Zero)
            {
                var error = Marshal.GetLastWin32Error();
                Log.Error($"Failed to register hook (type {_hookType}). Win32 error: {error}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns 0 without chaining when the hook is not registered.
        /// </summary>
        public int CallNext(int nCode, IntPtr wParam, IntPtr lParam) 
        {
            if (!IsRegistered)
            {
                Log.Warn("Called on unregistered hook");
                return 0;
            }
            return StaticMethods.CallNextHookEx(_hookHandle, nCode, wParam, lParam);
        }

        public void Unregister()
        {
            if (!IsRegistered)
            {
                Log.Warn("Hook is not registered, nothing to unregister");
                return;
            }
            if (!StaticMethods.UnhookWindowsHookEx(_hookHandle))
            {
                Log.Error($"Failed to unhook window hook: {_hookHandle}");
                int error = Marshal.GetLastWin32Error();
                Log.Error($"Failed to unhook window hook ({_hookHandle}). Win32 error: {error}");
            }
            // The handle is cleared even when unhooking fails, so later calls treat the hook as
            // gone.
            _hookHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Ignores the disposing flag and always unregisters.
        /// </summary>
        protected virtual void Dispose(bool _)
        {
            Unregister();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
