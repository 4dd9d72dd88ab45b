namespace weldaVo.iwObjects
{
    /// <summary>One caption of a profile attribute or picker node.</summary>
    public class WCaptionInfo
    {
        /// <summary>The server's id of a caption: its number.</summary>
        public static string GetIDByEnumID(weldaVo.IWInterfaces.IWEnumCaptionID id) => ((int)id).ToString();
    }
}
