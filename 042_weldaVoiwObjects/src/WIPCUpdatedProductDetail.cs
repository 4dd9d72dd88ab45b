namespace weldaVo.iwObjects
{
    /// <summary>One product of an update channel.</summary>
    public class WIPCUpdatedProductDetail
    {
    }
}
