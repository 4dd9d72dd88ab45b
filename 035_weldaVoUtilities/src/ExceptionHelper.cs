using System;
using System.Text;

namespace weldaVo.Utilities
{
    /// <summary>Text of an exception chain for error details.</summary>
    public static class ExceptionHelper
    {
        /// <summary>Type, message and stack trace of the exception and of each inner exception.</summary>
        public static string GetCompleteStackTrace(Exception ex)
        {
            var text = new StringBuilder();
            for (Exception current = ex; current != null; current = current.InnerException)
            {
                text.AppendFormat("{0}: {1}", current.GetType().FullName, current.Message).AppendLine();
                text.AppendLine(current.StackTrace);
            }
            return text.ToString();
        }
    }
}
