namespace weldaVo.Work.iwRestCloudEM
{
    /// <summary>
    /// POST request with a JSON body.
    /// </summary>
    public class WHttpPostRequest : WHttpWriteRequest
    {
        public WHttpPostRequest()
        {
            Method = "POST";
        }
    }
}
