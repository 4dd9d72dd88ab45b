using System;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Signature of a native Windows hook callback, for use with platform invoke.
    /// </summary>
    public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Signature of a native callback for window enumeration; a nonzero return continues
    /// enumeration.
    /// </summary>
    public delegate int EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

    /// <summary>
    /// This Interface defines the specific attributes & Methods \
    /// to be implemented by any web control hosting external dms web url content
    /// </summary>
    public interface IWDocWebControl : IDisposable
    {
        /// <summary>
        /// This property which shall notify & get the loggednUser
        /// </summary>
        string LoginUserId { get; set; }

        /// <summary>
        /// This property which shall notify & get the current customer id
        /// </summary>
        string CustomerId { get; set; }
        
        /// <summary>
        /// This property is used to patch the keyboard focus issue from Web Client into our outlook webview 
        /// </summary>
        bool PatchKeyboardFocus { get; set; }

        /// <summary>
        /// This method shall help loading any local html content when error ccurs during the process
        /// default will be loading InvalidUrl.html
        /// </summary>
        void NavigateToString(string htmlToShow);

        /// <summary>
        /// Call this to initialize the url.
        /// </summary>
        /// <param name="urlBasePath"></param>
        /// <param name="routeUrlPath"></param>
        /// <param name="token">Array of object as route url followed by access token</param>
        void InitDocumentUrl(string urlBasePath, string routeUrlPath, object token);
    }
}
