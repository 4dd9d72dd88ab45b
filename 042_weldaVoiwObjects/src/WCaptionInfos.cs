using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Captions of profile attributes and picker nodes. Without captions from the server every
    /// label is the given default, else the id's own name. With the server's captions (its
    /// answer of {id, label}: an attribute by its server field, a picker node by its number) a
    /// label the server lacks is the given default, else null.
    /// </summary>
    public class WCaptionInfos : IWCaptionInfos
    {
        private readonly WProfile _labels;

        public WCaptionInfos()
        {
        }

        /// <summary>The captions of the server's captions answer (as WCaptionConfig saves it).</summary>
        public WCaptionInfos(string json)
        {
            _labels = new WProfile();
            foreach (JObject caption in JObject.Parse(json)["data"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                _labels[(string)caption["id"]] = caption["label"];
            }
        }

        public string GetLabelByID(WSProfileAttributeID id) => _labels == null ? id.ToString() : _labels.GetAttributeValueByID(id) as string;

        public string GetLabelByID(IWEnumCaptionID id) => _labels == null ? id.ToString() : GetLabelByID(WCaptionInfo.GetIDByEnumID(id));

        public string GetLabelByID(string id) => _labels == null ? id : _labels.Text(id);

        public string GetLabelByID(WSProfileAttributeID id, string defaultCaption) => _labels?.GetAttributeValueByID(id) as string ?? defaultCaption;

        public string GetLabelByID(IWEnumCaptionID id, string defaultCaption) => GetLabelByID(WCaptionInfo.GetIDByEnumID(id), defaultCaption);

        public string GetLabelByID(string id, string defaultCaption) => _labels?.Text(id) ?? defaultCaption;

        /// <summary>The caption id named like the attribute, if there is one.</summary>
        public IWEnumCaptionID? GetCaptionId(WSProfileAttributeID id) => Enum.TryParse(id.ToString(), out IWEnumCaptionID captionId) ? captionId : (IWEnumCaptionID?)null;
    }
}
