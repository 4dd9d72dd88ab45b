namespace weldaVo.iwObjects
{
    /// <summary>One caption of a profile attribute or picker node.</summary>
    public class WCaptionInfo
    {
    }
}
