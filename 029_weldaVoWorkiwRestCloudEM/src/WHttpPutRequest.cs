namespace weldaVo.Work.iwRestCloudEM
{
    /// <summary>
    /// PUT request with a JSON body.
    /// </summary>
    public class WHttpPutRequest : WHttpWriteRequest
    {
        public WHttpPutRequest()
        {
            Method = "PUT";
        }
    }
}
