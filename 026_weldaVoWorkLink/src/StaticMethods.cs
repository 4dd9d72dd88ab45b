/*
 * Exposes native window, atom and message calls and one options lookup as settable static
 * delegates, so code can call through properties that tests may replace. Each default forwards its
 * arguments unchanged to NativeMethods or WOptionsManager and returns that result.
 */
using System;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.Work.Link
{
   [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
   public sealed class StaticMethods
   {
       /// <summary>
       /// Func cannot declare a ref parameter, so this delegate type lets GetWindowThreadProcessId
       /// pass the process id back to the caller by reference.
       /// </summary>
       public delegate TResult Func_T1_refT2<in T1, T2, out TResult>(T1 arg1, ref T2 arg2);

       /// <summary>
       /// The internal members can be replaced only from within this assembly, while the public
       /// ones can be replaced from any caller.
       /// </summary>
       internal static Func<string, string, IntPtr> FindWindow { get; set; } = (string lpClassName, string lpWindowName) => { return NativeMethods.FindWindow(lpClassName, lpWindowName); };

       internal static Func<string, short> GlobalAddAtom { get; set; } = (string atomName) => { return NativeMethods.GlobalAddAtom(atomName); };

       internal static Func<IntPtr, uint, IntPtr, IntPtr, bool> PostMessage { get; set; } = (IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam) => { return NativeMethods.PostMessage(hWnd, Msg, wParam, lParam); };

       internal static Func<short, short> GlobalDeleteAtom { get; set; } = (short atom) => { return NativeMethods.GlobalDeleteAtom(atom); };

       public static Func<IWOptions, string, string, string, string> WOptionsManager_GetOptionValue { get; set; } = (IWOptions wOptions, string optionName, string optionKey, string defaultValue) => { return WOptionsManager.GetOptionValue(wOptions, optionName, optionKey, defaultValue); };

       public static Func<IntPtr, int> SetForegroundWindow { get; set; } = (IntPtr hwnd) => { return NativeMethods.SetForegroundWindow(hwnd); };

       public static Func<IntPtr, IntPtr, string, string, IntPtr> FindWindowEx { get; set; } = (IntPtr hwndParent, IntPtr hwndChildAfter, string lpClassName, string lpWindowName) => { return NativeMethods.FindWindowEx(hwndParent, hwndChildAfter, lpClassName, lpWindowName); };

       /// <summary>
       /// The ref argument is passed straight through, so the process id written by the native call
       /// reaches the caller's variable.
       /// </summary>
       public static Func_T1_refT2<IntPtr, uint, uint> GetWindowThreadProcessId { get; set; } = (IntPtr hwnd, ref uint lpdwProcessId) => { return NativeMethods.GetWindowThreadProcessId(hwnd,ref lpdwProcessId); };
   }
}
