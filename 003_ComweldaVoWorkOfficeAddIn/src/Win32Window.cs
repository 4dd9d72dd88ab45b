using System;
using System.Windows.Forms;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>A host window, by its handle, as the owner of the add-in's dialogs.</summary>
    public class Win32Window : IWin32Window
    {
        public Win32Window(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>A window by the handle Office gives as a number (Excel's Hwnd).</summary>
        public Win32Window(int handle)
            : this(new IntPtr(handle))
        {
        }

        public IntPtr Handle { get; }
    }
}
