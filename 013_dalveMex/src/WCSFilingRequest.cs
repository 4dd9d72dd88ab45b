using Interop.MIVONOR;

namespace dalveMex
{
    /// <summary>
    /// Holds a mail message to be filed and the result of its filing.
    /// </summary>    
    public class WCSFilingRequest
    {
        /// <summary>
        /// Gets the WCS filing request for internal use.
        /// </summary>
        public virtual MAPIExMessage MXMessage { get; private set; }        
        
        /// <summary>
        /// Gets or sets the Filing Result for the request
        /// </summary>
        public virtual WCSFilingResult FilingResult { get; set; } = new WCSFilingResult();

        /// <summary>
        /// Initializes a new instance of the <see cref="WCSFilingRequest"/> class.
        /// </summary>
        /// <param name="mxMessage">MAPI message as cached MAPI message for internal use.</param>
        public WCSFilingRequest(MAPIExMessage mxMessage)
        {
            // Stored as given; null is not rejected here.
            MXMessage = mxMessage;
        }
    }
}
