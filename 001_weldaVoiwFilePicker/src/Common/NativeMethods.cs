using System.Runtime.InteropServices;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>
    /// P/Invoke declarations for user32 system metrics.
    /// </summary>
    internal sealed class NativeMethods
    {
        /// <summary>
        /// https://docs.microsoft.com/en-us/windows/desktop/api/winuser/nf-winuser-getsystemmetrics
        /// </summary>
        /// <param name="nIndex">Value specifying SystemMetric or Windows setting to retrieve</param>
        /// <returns>
        /// Metric requested.  If the nIndex parameter is 0 or an invalid value, the return value is 0.
        /// </returns>
        [DllImport("user32.dll")]
        internal static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// Virtual screen metric indices: origin X, Y, then width and height of the bounding box of
        /// all monitors.
        /// </summary>
        internal const int SM_XVIRTUALSCREEN = 76;
        internal const int SM_YVIRTUALSCREEN = 77;
        internal const int SM_CXVIRTUALSCREEN = 78;
        internal const int SM_CYVIRTUALSCREEN = 79;

    }
}
