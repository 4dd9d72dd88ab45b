namespace weldaVo.iwObjects
{
    /// <summary>One result detail of a reported activity.</summary>
    public class WIPCActivityResultDetail
    {
    }
}
