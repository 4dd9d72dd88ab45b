using System;
using System.Windows.Forms;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Reports an error to the user: logs it, then shows the message (with the exception's
    /// details when asked for or given) in an error message box titled with its source.
    /// </summary>
    public static class iwErrorBox
    {
        public static void Show(Exception ex) => Show(ex?.Message, ex, null, null, false);

        public static void Show(Exception ex, string source, string details, bool showDetails) => Show(ex?.Message, ex, source, details, showDetails);

        public static void Show(Exception ex, string source) => Show(ex?.Message, ex, source, null, false);

        public static void Show(string message, Exception ex) => Show(message, ex, null, null, false);

        public static void Show(string message, Exception ex, string source) => Show(message, ex, source, null, false);

        public static void Show(string message, Exception ex, string source, string details) => Show(message, ex, source, details, false);

        public static void Show(string message, Exception ex, string source, string details, bool showDetails)
        {
            Log.PublishException(ExceptionType.Error, ex, message);
            string text = details != null || (showDetails && ex != null)
                ? message + Environment.NewLine + Environment.NewLine + (details ?? ex.ToString())
                : message;
            MessageBox.Show(text, source ?? Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
