/*
 * Exposes FindWindow and PostMessage from NativeMethods publicly, passing arguments straight
 * through and returning results unchanged.
 */
using System;

namespace dalveMex
{
    public static class NativeMethodsWrapper
    {
        public static IntPtr FindWindow(string className, string windowTitle)
        {
            return NativeMethods.FindWindow(className, windowTitle);
        }

        public static IntPtr PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam)
        {
            return NativeMethods.PostMessage(hWnd, Msg, wParam, lParam);
        }
    }
}
