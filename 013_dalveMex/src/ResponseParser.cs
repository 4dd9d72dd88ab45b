/*
 * Pulls the code and code_message values out of a JSON error body by plain string search rather
 * than a JSON parser. Each ref argument is overwritten only when its key, a later colon and a
 * later comma are all found; otherwise it keeps the caller's value.
 */
namespace dalveMex
{
    /// <summary>
    /// Contains the response parser.
    /// </summary>
    public static class ResponseParser
    {
        /// <summary>
        /// Parser method.
        /// </summary>
        /// <param name="json">JSON content.</param>
        /// <param name="errorCode">Error code.</param>
        /// <param name="errorMessage">Error Message.</param>
        public static void Parse(string json, ref string errorCode, ref string errorMessage)
        {
            const string code = "code";
            const string codeMessage = "code_message";
            const string comma = ",";
            const char separator = ':';

            // The key must sit above position 0. For {"code":"E42","code_message":"Bad",} the key
            // is at 2, the colon at 7 and the comma at 13, so the slice "E42" with quotes trims to
            // E42.
            int index = json.IndexOf(code, System.StringComparison.Ordinal);
            if (index > 0)
            {
                index = json.IndexOf(separator, index) + 1;
                int end = json.IndexOf(comma, index, System.StringComparison.Ordinal);
                if (end > 0)
                {
                    errorCode = json.Substring(index, end - index);
                    errorCode = errorCode.Trim().Trim(@"""".ToCharArray()).Trim();
                }
            }

            index = json.IndexOf(codeMessage, System.StringComparison.Ordinal);
            if (index <= 0)
            {
                return;
            }

            index = json.IndexOf(separator, index) + 1;
            int finish = json.IndexOf(comma, index, System.StringComparison.Ordinal);
            // A value with no comma after it, such as the last field before the closing brace,
            // leaves errorMessage unchanged.
            if (finish <= 0)
            {
                return;
            }

            errorMessage = json.Substring(index, finish - index);
            errorMessage = errorMessage.Trim().Trim(@"""".ToCharArray()).Trim();
        }
    }
}
