/*
 * Holds the shared state of an API wrapper: a query object created in the constructor, plus the
 * return code, error text, exception, raw response and XRateLimit of the last request, which only
 * derived classes can set.
 */
using System;

namespace weldaVo.Work.iwRestCloudEM
{
    public abstract class WApiBase
    {
        #region com_apis_rest_object

        public WHttpRequestQuery Query { get; protected set; }
        protected WApiBase()
        {
            Query = new WHttpRequestQuery();
        }
        
        public int LastReturnCode { get; protected set; }
        public string LastRequestError { get; protected set; }
        public Exception LastRequestException { get; protected set; }
        public string LastResponse { get; protected set; }
        public int XRateLimit { get; protected set; }

        protected bool IsReturnCodeOK(int retCode)
        {
            // Success means 200, 201 or 202 only; any other code, including 204, counts as
            // failure.
            return (retCode >= 200 && retCode <= 202);
        }
        #endregion
    }
}
