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

        public IntPtr Handle { get; }
    }
}
