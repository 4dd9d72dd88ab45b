namespace weldaVo.Work.iwRestCloudEM
{
    /// <summary>
    /// GET request: WHttpWebRequest is the GET.
    /// </summary>
    public class WHttpGetRequest : WHttpWebRequest
    {
    }
}
