using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Captions of profile attributes and picker nodes. Without captions from the server every
    /// label is the given default, else the id's own name.
    /// </summary>
    public class WCaptionInfos : IWCaptionInfos
    {
        public string GetLabelByID(WSProfileAttributeID id) => id.ToString();

        public string GetLabelByID(IWEnumCaptionID id) => id.ToString();

        public string GetLabelByID(string id) => id;

        public string GetLabelByID(WSProfileAttributeID id, string defaultCaption) => defaultCaption;

        public string GetLabelByID(IWEnumCaptionID id, string defaultCaption) => defaultCaption;

        public string GetLabelByID(string id, string defaultCaption) => defaultCaption;
    }
}
