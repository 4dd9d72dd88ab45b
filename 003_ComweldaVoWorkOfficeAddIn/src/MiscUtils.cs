using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using weldaVo;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using IWinterfaces = weldaVo.IWInterfaces;
using IAddinInterface = Com.weldaVo.IWAddinInterfaces;
using SR = weldaVo.Common.Properties;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;

namespace Com.weldaVo.WorkOfficeAddIn
{
	public class MiscUtils
	{
		private Hashtable _componentHash;
		private WEvents _wEvents;

		public MiscUtils()
		{
			_componentHash = new Hashtable();
		}

		/// <summary>
		/// Creates an instance of the given class.
		/// </summary>
		/// <param name="assemblyName">Assembly name.</param>
		/// <param name="componentID">Component id.</param>
		/// <param name="bThrowError">true to throw exception otherwise null</param>
		/// <returns>An object that represent the instance of specified string.</returns>
		internal object CreateInstance(string assemblyName, string componentID, bool bThrowError)
		{
			Log.TraceEnter();

			object instance = null;

			// A cache hit returns the stored instance without checking assemblyName, so the same
			// componentID from a different assembly still yields the first instance.
			if (_componentHash.ContainsKey(componentID))
			{
				Log.TraceExit();

				return _componentHash[componentID];
			}

			try
			{
				// The type is resolved from an assembly-qualified name, e.g. "Ns.Widget,
				// WidgetLib"; the true flag allows a non-public parameterless constructor.
				instance = Activator.CreateInstance(
					Type.GetType(string.Format("{0}, {1}", componentID, assemblyName)), true);

				// Only successful creations are cached, so a failed id is retried on the next
				// call.
				if (instance != null)
					_componentHash.Add(componentID, instance);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e);

				// When bThrowError is false the failure is only published and null is returned.
				if (bThrowError)
					throw new Exception(e.Message +
						ExceptionHelper.GetCompleteStackTrace(e));
			}

			Log.TraceExit(string.Format("return : {0} of {1} is created {2}.", componentID,
				assemblyName, (instance != null) ? "successful" : "failed"));

			return instance;
		}

		/// <summary>
		/// Gets all cached components.
		/// </summary>
		/// <returns>Component hash table.</returns>
		internal Hashtable GetCachedInstance()
		{
			return _componentHash;
		}

		/// <summary>
		/// Clean up all cached components
		/// </summary>
		internal void CleanupCachedComponents()
		{
			//Clean up hashtable
			_componentHash.Clear();
			// After this the cache field is null, so CreateInstance and GetCachedInstance must not
			// be used again on this instance.
			_componentHash = null;
		}

		/// <summary>
		/// Places the specified event in to parameter.
		/// </summary>
		/// <param name="wEvents">WEvents to place.</param>
		internal void SetWEvents(WEvents wEvents)
		{
			_wEvents = wEvents;
		}

		/// <summary>
		/// Shows whether to save the specified file or not.
		/// </summary>
		/// <param name="FileName">File name whose save is prompted.</param>
		/// <returns>Result of message box after displaying the message.</returns>
		public DialogResult WantToSaveThis(string FileName, string optionalAutoRecoveryPrompt)
		{
			Log.TraceEnter();

			string msg = string.Format(SR.LocalizableResources.IDS_MSG_PROMPT_SAVE, FileName);

			DialogResult result;

			// With the No button disabled the auto-recovery text is never appended, and the caller
			// sees OK instead of Yes.
			if (DisableNoButton())
			{
				result = iwMessageBox.Show(msg, SR.LocalizableResources._WELDAVO_NORMAL,
					MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
			}
			else
			{
				if (!string.IsNullOrEmpty(optionalAutoRecoveryPrompt))
				{
					msg += Environment.NewLine + Environment.NewLine + optionalAutoRecoveryPrompt;
				}

				result = iwMessageBox.Show(msg, SR.LocalizableResources._WELDAVO_NORMAL,
					MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
			}

			Log.TraceExit();

			return result;
		}
		/// <summary>
		/// Same prompt as the overload above, but parented to the given owner window.
		/// </summary>
		public DialogResult WantToSaveThis(IWin32Window owner, string FileName, string optionalAutoRecoveryPrompt)
		{
			Log.TraceEnter();

			string msg = string.Format(SR.LocalizableResources.IDS_MSG_PROMPT_SAVE, FileName);

			DialogResult result;

			if (DisableNoButton())
			{
				result = iwMessageBox.Show(owner, msg, SR.LocalizableResources._WELDAVO_NORMAL,
					MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
			}
			else
			{
				if (!string.IsNullOrEmpty(optionalAutoRecoveryPrompt))
				{
					msg += Environment.NewLine + Environment.NewLine + optionalAutoRecoveryPrompt;
				}

				result = iwMessageBox.Show(owner, msg, SR.LocalizableResources._WELDAVO_NORMAL,
					MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
			}

			Log.TraceExit();

			return result;
		}
		private static bool DisableNoButton()
		{
			Log.TraceEnter();

			bool res = false;

			// The option defaults to "N", so the No button stays enabled unless the server sets
			// it.
			string integrationOption = WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "integration", "Disable No Button", "N");
			if (!string.IsNullOrEmpty(integrationOption))
			{
				// Accepts "Y" in any case or "1"; anything else, including "true", leaves the No
				// button enabled.
				if (string.Compare(integrationOption, "Y", StringComparison.OrdinalIgnoreCase) == 0 || integrationOption.Equals("1"))
				{
					res = true;
				}
			}

			Log.TraceExit(string.Format("{0}", res));

			return res;
		}

		public bool RemoveMergeLinkOnClose()
		{
			Log.TraceEnter();

			bool res = false;

			string integrationOption = WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "integration", "RemoveMergeLinkOnClose", "");
			if (!string.IsNullOrEmpty(integrationOption))
			{
				// Unlike DisableNoButton, this comparison is case-sensitive, so "y" does not
				// enable the option.
				if (string.Compare(integrationOption, "Y") == 0 || integrationOption.Equals("1"))
				{
					res = true;
				}
			}

			Log.TraceExit(string.Format("{0}", res));

			return res;
		}

		public static bool IsCostRecoveryEnabled()
		{
			if (string.Compare(WOptionsManager.GetOptionValue(WServerMgr.Instance.Options,
				"costrecovery", "Enabled", "n"), "y", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns minutes clamped to 1..60; unparsable values also become 1, e.g. "0" gives 1 and
		/// "90" gives 60.
		/// </summary>
		public static int GetConstRecoveryInterval()
		{
			int recoveryInterval;

			if (int.TryParse(WOptionsManager.GetOptionValue(WServerMgr.Instance.Options,
				"costrecovery", "Interval", "1"), out recoveryInterval))
			{
				if (recoveryInterval <= 0)
					recoveryInterval = 1;
				else if (recoveryInterval > 60)
					recoveryInterval = 60;
			}
			else
				recoveryInterval = 1;

			return recoveryInterval;
		}

		/// <summary>
		/// Returns null when cost recovery is disabled, so callers must check before use.
		/// </summary>
		public static IWinterfaces.IWCostRecovery CreateCostRecovery(EventHandler OnCostTick)
		{
			WCostRecovery costRecovery = null;

			if (IsCostRecoveryEnabled())
			{
				costRecovery = WCostRecovery.Instance();
				// Minutes to milliseconds, e.g. 5 becomes 300000.
				costRecovery.Interval = GetConstRecoveryInterval() * 60 * 1000;
				// The handler is added on every call to the shared instance, so repeated calls
				// attach it more than once.
				costRecovery.CostTick += OnCostTick;
			}

			return costRecovery;
		}

		public bool LogCostRecoveryHistory(IWinterfaces.IWDocument document, IWinterfaces.IWCostRecovery costRecovery,
			IWinterfaces.IWCommand auditCommand)
		{
			if (document == null)
				throw new ArgumentNullException("document");

			if (costRecovery == null)
				throw new ArgumentNullException("costRecovery");

			if (auditCommand == null)
				throw new ArgumentNullException("auditCommand");

			//Log the cost recovery history
			long duration = costRecovery.GetCost(document.FilePath) / 1000;

			// do not log cost of 0
			if (duration > 0)
			{
				WContextItems leftContextItems = new WContextItems();

				// The context collection is handed to the command before it is filled; the items
				// added below are read when Execute runs.
				auditCommand.Initialize(leftContextItems);

				leftContextItems.Add("weldaVo.SelectedWObject", document);
				leftContextItems.Add("weldaVo.AuditTrailType", IWinterfaces.IWDocumentHistoryType.iwHistoryEdit);
				leftContextItems.Add("weldaVo.AuditEditDuration", duration);

				// Success needs both a non-error return and the audit-inserted status; either
				// failing returns false.
				if (auditCommand.Execute() == -1 ||
					auditCommand.CommandExecuteStatus != IWinterfaces.IWCommandExecuteStatus.Command_AuditTrailInserted)
				{
					return false;
				}
			}
			// A zero duration counts as success even though nothing was written.
			return true;
		}


		/// <summary>
		/// Opens a file with various operation control.
		/// </summary>
		/// <param name="addinFile">The add-in file to open.</param>
		/// <param name="openType">The attempted file operation.</param>
		/// <returns>True if open file operation is sucessful;</returns>
		public bool IWLNRLOpenFile(IAddinInterface.IWAddinFile addinFile, IWinterfaces.IWEnumAttemptFileOperation openType)
		{
			bool retValue = false;
			try
			{
				IWinterfaces.IWNgcFile ngcFile = null;
				// The Ngc check runs first so ngcFile is set for the fallback below even when the
				// path does not exist locally.
				if (Com.weldaVo.iwCommandUtilities.NgcUtility.IsNgcFile(addinFile.FullName, out ngcFile) || FileUtil.FileExists(addinFile.FullName) == 1)
				{
					IWinterfaces.IWDocument wDocument = addinFile.WDocument ?? ngcFile?.GetWDocument();
					if (wDocument != null)
					{
						// An empty link is refetched from the server only while connected;
						// otherwise the empty link is used as is.
						if (string.IsNullOrEmpty(wDocument.IWL) && wDocument.Server.Connected)
							wDocument = wDocument.Server.RestAgency.DocumentAgent.GetDocument(wDocument);

						switch (openType)
						{
							case IWinterfaces.IWEnumAttemptFileOperation.Shell_File:
								retValue = IWLink.FromIWL(wDocument.IWL).AppendCommand("WShellFileOpenCmd").Start() != null;
								break;
							case IWinterfaces.IWEnumAttemptFileOperation.Share_File:
								retValue = IWLink.FromIWL(wDocument.IWL).AppendCommand("WFileOpenReadonlyCmd").Start() != null;
								break;
							case IWinterfaces.IWEnumAttemptFileOperation.FileReadOnlyAttribute:
								retValue = IWLink.FromIWL(wDocument.IWL).AppendCommand("WProtectedFileOpenCmd").Start() != null;
								break;
							default:
								// Unsupported operations throw here but are caught below, so the
								// method returns false instead of propagating.
								throw new NotImplementedException(string.Format("attempt operation {0} is not supported", openType));
						}
					}
				}
			}
			catch (Exception error)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, error, "IWLNRLOpenFile");
				retValue = false;
			}

			return retValue;
		}


		/// <summary>
		/// Checks if the window given by the handle is one of the blocking dialogs.
		/// </summary>
		/// <param name="hWnd">The window handle to check.</param>
		/// <returns>True if the window is one of the blocking dialogs; otherwise, false.</returns>
		public static bool IsBlockingDialog(IntPtr hWnd)
		{
			// Handles that are zero or no longer valid are rejected before any window text is
			// read.
			if (hWnd == IntPtr.Zero || !StaticMethods.IsWindow(hWnd))
				return false;

			// Get the window's caption
			var sbWndText = new StringBuilder(256);
			// The 50 ms timeout keeps a hung window from blocking the caller; a timeout reads as
			// zero length and rejects the window.
			if (StaticMethods.GetWindowTextWithTimeout(hWnd, sbWndText, sbWndText.Capacity, 50) <= 0)
				return false;

			var wndText = sbWndText.ToString();

			// IndexOf is better than Contains when StringComparison param is specified
			if (!_captionsToCheck.Any(caption => wndText.IndexOf(caption, StringComparison.OrdinalIgnoreCase) >= 0))
				return false;

			// Verify that the window is a dialog or message box
			var sbClassName = new StringBuilder(256);
			if (StaticMethods.GetClassName(hWnd, sbClassName, sbClassName.Capacity) == 0)
				return false;

			var dialogFound = false;
			// "#32770" is the standard Windows dialog class; other classes are never reported as
			// blocking.
			if (string.Equals(sbClassName.ToString(), "#32770", StringComparison.OrdinalIgnoreCase))
			{
				// Check window text for child windows with class name "MSOUNISTAT"
				StaticMethods.EnumChildWindows(hWnd, (hWndChild, lParam) =>
				{
					// The builders are reused for each child, so they are cleared first to avoid
					// mixing text from earlier windows.
					sbClassName.Clear();
					if (StaticMethods.GetClassName(hWndChild, sbClassName, sbClassName.Capacity) != 0 &&
						string.Equals(sbClassName.ToString(), "MSOUNISTAT", StringComparison.OrdinalIgnoreCase))
					{
						sbWndText.Clear();
						if (StaticMethods.GetWindowTextWithTimeout(hWndChild, sbWndText, sbWndText.Capacity, 50) > 0)
						{
							wndText = sbWndText.ToString();
							// Verify that the window text is one of the expected dialog texts
							if (_dialogWindowTexts.Any(text => wndText.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
							{
								dialogFound = true;
								// Returning 0 stops the child enumeration at the first match.
								return 0;
							}
						}
					}
					// Continue enumeration
					return 1;
				}, IntPtr.Zero);
			}

			return dialogFound;
		}

		/// <summary>
		/// Checks if a blocking dialog is open for a given process ID.
		/// </summary>
		/// <param name="activeProcessId">Process ID of the application to check.</param>
		/// <returns>True if a blocking dialog is open; otherwise, false.</returns>
		public static bool IsBlockingDialogOpen(int activeProcessId)
		{
			// Zero and negative ids are treated as no process, so nothing is enumerated.
			if (activeProcessId <= 0)
				return false;

			var dialogFound = false;

			// Enumerate all top-level windows
			StaticMethods.EnumWindows((hWnd, lParam) =>
			{
				// Get the process ID of the window
				var procId = StaticMethods.GetWindowProcessId(hWnd);

				// Check if the process ID matches the provided process ID
				if (activeProcessId != procId)
					return 1;

				if (IsBlockingDialog(hWnd))
				{
					dialogFound = true;
					return 0;
				}
				// Continue enumeration
				return 1;
			}, IntPtr.Zero);

			return dialogFound;
		}

		private static readonly string[] _captionsToCheck = { "Microsoft Word", "Microsoft Excel", "Microsoft PowerPoint" };

		/// <summary>
		/// Matched as substrings of the child window text, ignoring case.
		/// </summary>
		private static readonly HashSet<string> _dialogWindowTexts = new HashSet<string>
		{
			"200561",
			"201306",
			"102187",
			"102161",
			"400205",
		};
	}

	/// <summary>
	/// Host class for current COM component.
	/// </summary>
	public class MyHost :
		System.Windows.Forms.AxHost
	{
		public MyHost() : base((string)null)
		{ }

		/// <summary>
		/// Converts an Image object to stdole.IPictureDisp object.
		/// </summary>
		/// <param name="image">An image to convert.</param>
		/// <returns>An object of type stdole.IPictureDisp</returns>
		public static stdole.IPictureDisp Convert(System.Drawing.Image image)
		{
			if (image == null)
				return null;

			return ((stdole.IPictureDisp)
				System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image));
		}

		/// <summary>
		/// Converts an Image object to stdole.IPictureDisp object.
		/// </summary>
		/// <param name="image">An image to convert.</param>
		/// <param name="fixDpi">OS zoom indifferent</param>
		/// <returns>An object of type stdole.IPictureDisp</returns>
		public static stdole.IPictureDisp Convert(System.Drawing.Image image, bool fixDpi)
		{
			if (image == null)
				return null;

			if (!fixDpi)
				return Convert(image);

			int stdHeight = SystemInformation.IconSize.Height;
			// Scales by 32 over the current icon height, e.g. a 16x16 image with 32 px icons stays
			// 16x16 and with 48 px icons becomes 10x10.
			int newWidth = image.Width * 32 / stdHeight;
			int newHeight = image.Height * 32 / stdHeight;

			Bitmap target = new Bitmap(newWidth, newHeight);
			using (Graphics g = Graphics.FromImage(target))
			{
				g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
				g.DrawImage(image, 0, 0, newWidth, newHeight);
			}

			return Convert(target);
		}
	}

	/// <summary>
	/// Native calls are exposed as settable delegates so they can be replaced, for example in
	/// tests.
	/// </summary>
	internal sealed class StaticMethods
	{
		public delegate void Action_T1_outT2<T1, T2>(T1 arg1, out T2 arg2);

		public static Action_T1_outT2<object, string[]> GetDocumentOpenTypes { get; set; } = (object oApp, out string[] documentExtensions ) =>
		{
			BaseOfficeAppPatcher.GetDocumentOpenTypes(oApp, out documentExtensions);
		};

		internal static Func<uint> GetCurrentThreadId { get; set; } = () =>
		{
			return NativeMethods.GetCurrentThreadId();
		};

		internal static Func<int, HookProc, IntPtr, uint, IntPtr> SetWindowsHookEx { get; set; } = 
			(int idHook, HookProc lpfn, IntPtr hInstance, uint threadId) =>
		{
			return NativeMethods.SetWindowsHookEx(idHook, lpfn, hInstance, threadId);
		};

		internal static Func<IntPtr, bool> UnhookWindowsHookEx { get; set; }= (IntPtr idHook) =>
		{
			return NativeMethods.UnhookWindowsHookEx(idHook);
		};

		internal static Func<IntPtr, int, IntPtr, IntPtr, int> CallNextHookEx { get; set; }= (IntPtr hHook, int nCode, IntPtr wParam, IntPtr lParam) =>
		{
			return NativeMethods.CallNextHookEx(hHook, nCode, wParam, lParam);
		};

		internal static Func<IntPtr, StringBuilder, int, int> GetWindowText { get; set; }= (IntPtr hWnd, StringBuilder sb, int length) =>
		{
			return NativeMethods.GetWindowText(hWnd, sb, length);
		};

		internal static Func<IntPtr, StringBuilder, int, int> GetClassName { get; set; }= (IntPtr hWnd, StringBuilder sb, int length) =>
		{
			return NativeMethods.GetClassName(hWnd, sb, length);
		};

		internal static Func<IntPtr, IntPtr, string, string, IntPtr> FindWindowEx { get; set; }= (IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow) =>
		{
			return NativeMethods.FindWindowEx(hwndParent, hwndChildAfter, lpszClass, lpszWindow);
		};

		internal static Func<EnumWindowsProc, IntPtr, int> EnumWindows { get; set; }= (EnumWindowsProc lpEnumFunc, IntPtr lParam) =>
		{
			return NativeMethods.EnumWindows(lpEnumFunc, lParam);
		};

		internal static Func<IntPtr, EnumWindowsProc, IntPtr, int> EnumChildWindows { get; set; }= (IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam) =>
		{
			return NativeMethods.EnumChildWindows(hWndParent, lpEnumFunc, lParam);
		};

		internal static Func<IntPtr, uint> GetWindowProcessId { get; set; }= (IntPtr hwnd) =>
		{
			uint processId = default;
			NativeMethods.GetWindowThreadProcessId(hwnd, ref processId);

			return processId;
		};

		internal static Func<IntPtr, bool> IsWindow { get; set; }= (IntPtr hWnd) =>
		{
			return NativeMethods.IsWindow(hWnd);
		};

		internal static Func<IntPtr, StringBuilder, int, int, int> GetWindowTextWithTimeout { get; set; }= (IntPtr hWnd, StringBuilder sb, int length, int timeoutMilliseconds) =>
		{
			try
			{
				// The read runs on a worker task so the wait can be abandoned; a timed-out task
				// keeps running and may still write into sb later.
				var task = Task.Run(() => NativeMethods.GetWindowText(hWnd, sb, length));
				if (task.Wait(timeoutMilliseconds))
					return task.Result;
				else
					Log.Debug($"GetWindowText timed out ({timeoutMilliseconds}) for handle: 0x{hWnd:X}");
				return 0;
			}
			catch (Exception ex)
			{
				Log.Error("GetWindowTextWithTimeout failed", ex);
				return 0;
			}
		};
	}
}
