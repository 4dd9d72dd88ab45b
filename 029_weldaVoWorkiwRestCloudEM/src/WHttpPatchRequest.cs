namespace weldaVo.Work.iwRestCloudEM
{
    /// <summary>
    /// PATCH request with a JSON body.
    /// </summary>
    public class WHttpPatchRequest : WHttpWriteRequest
    {
        public WHttpPatchRequest()
        {
            Method = "PATCH";
        }
    }
}
