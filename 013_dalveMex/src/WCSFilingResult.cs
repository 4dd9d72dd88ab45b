namespace dalveMex
{
    /// <summary>
    /// Class to hold the filing information and to parse the error string.
    /// </summary>
    public class WCSFilingResult
    {
        /// <summary>
        /// Gets or sets a value whether the mail item is filed or not.
        /// </summary>
        public virtual bool IsFiled { get; set; } = false;

        /// <summary>
        /// Gets the Error message.
        /// </summary>
        public virtual string ErrorMessage { get; private set; } = string.Empty;

        /// <summary>
        /// Gets the error code.
        /// </summary>
        public virtual string ErrorCode { get; private set; } = string.Empty;
        
        /// <summary>
        /// Gets or sets LastReturnCode
        /// </summary>
        public virtual int LastReturnCode { get; set; }

        /// <summary>
        /// Rate limit figure as reported for this request.
        /// </summary>
        public virtual int XRateLimit { get; set; }

        /// <summary>
        /// Gets or sets the filing information of the weldaVo document after filing is done.
        /// </summary>
        public virtual ItemFiledInfo FiledInfo { get; set; } = new ItemFiledInfo();

        /// <summary>
        /// Sets the error.
        /// </summary>
        public string Error
        {
            // Write-only: the raw server response is parsed into ErrorCode and ErrorMessage, each
            // left empty when its field cannot be found.
            set
            {
                string message = string.Empty;
                string code = string.Empty;

                // Parse throws on a null value, so callers must pass a string.
                ResponseParser.Parse(value, ref code, ref message);

                ErrorCode = code;
                ErrorMessage = message;
            }
        }
    }
}
