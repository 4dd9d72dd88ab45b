using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace weldaVo.Utilities
{
    /// <summary>Date conversions, enum parsing and small desktop helpers.</summary>
    public static class MiscUtility
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>0 when both times fall in the same second, else -1 or 1 as DateTime.Compare.</summary>
        public static int IsSameTime(DateTime first, DateTime second)
        {
            long delta = first.ToUniversalTime().Ticks / TimeSpan.TicksPerSecond - second.ToUniversalTime().Ticks / TimeSpan.TicksPerSecond;
            return Math.Sign(delta);
        }

        /// <summary>ISO 8601 in UTC, e.g. "2024-05-01T10:00:00Z".</summary>
        public static string ToUTCFormat(this DateTime time)
        {
            return time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        public static long ToUnixTime(DateTime time)
        {
            return (long)(time.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        /// <summary>Seconds since 1970 as local time.</summary>
        public static DateTime FromUnixTime(long seconds)
        {
            return UnixEpoch.AddSeconds(seconds).ToLocalTime();
        }

        public static T ToEnum<T>(string name) where T : struct
        {
            return (T)Enum.Parse(typeof(T), name, true);
        }

        /// <summary>
        /// Shows a tray notification, for a few seconds when autoHide is set; logged instead where
        /// there is no desktop.
        /// </summary>
        public static void SendToastNofication(string title, string message, bool autoHide)
        {
            try
            {
                var icon = new NotifyIcon { Icon = System.Drawing.SystemIcons.Information, Visible = true, BalloonTipTitle = title, BalloonTipText = message };
                icon.BalloonTipClosed += (sender, e) => icon.Dispose();
                icon.ShowBalloonTip(autoHide ? 5000 : 30000);
            }
            catch (Exception ex)
            {
                Log.Info(string.Format("notification not shown ({0}): {1} - {2}", ex.Message, title, message));
            }
        }

        /// <summary>Frees a GDI bitmap handle; there is nothing to free where GDI is not native.</summary>
        public static bool DeleteObject(IntPtr handle)
        {
            try
            {
                return GdiDeleteObject(handle);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return false;
            }
        }

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern bool GdiDeleteObject(IntPtr handle);
    }
}
