namespace seldeRel
{
    public static class HttpStatusCodes
    {
        /// <summary>
        /// SUMMARY: Determines if the http status code indicates some sort
        /// of network error that might be intermittent. This is used to decide
        /// whether in the case of an error something should be retried. For example,
        /// if login fails ever and the http status on the failure is not a network
        /// error we do not attempt to retry the login.
        /// </summary>
        /// <param name="nHttpStatusCode"></param>
        /// <returns>bool</returns>
        public static bool IsNetworkError(int nHttpStatusCode)
        {
            // Redirects, the auth challenges 401, 407 and 511, timeouts, 429 throttling and 503
            // count as retryable. Every other code, including 500, returns false.
            switch (nHttpStatusCode)
            {
                case 302:
                case 303:
                case 305:
                case 307:
                case 308:
                case 401:
                case 407:
                case 408:
                case 429:
                case 450:
                case 503:
                case 504:
                case 511:
                case 598:
                case 599:
                    return true;
                default:
                    return false;
            }
        }
    }
}
