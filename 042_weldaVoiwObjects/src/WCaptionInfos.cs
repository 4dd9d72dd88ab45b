using System;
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

        /// <summary>The caption id named like the attribute, if there is one.</summary>
        public IWEnumCaptionID? GetCaptionId(WSProfileAttributeID id) => Enum.TryParse(id.ToString(), out IWEnumCaptionID captionId) ? captionId : (IWEnumCaptionID?)null;
    }
}
