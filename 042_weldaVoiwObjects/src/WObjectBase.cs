using System;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The base of the objects of the document store: an id ("DB!123" or "DB!123.4"), database,
    /// the server it came from, and its profile attributes. Folders, workspaces and documents
    /// derive from it.
    /// </summary>
    public class WObjectBase : IWObject
    {

        /// <summary>The profile attributes, by server field.</summary>
        public WProfile Profile { get; } = new WProfile();

        public string ID { get; set; }

        public string Database
        {
            get => Profile.Text("database");
            set => Profile["database"] = value;
        }

        /// <summary>Host name of the server the object came from.</summary>
        public string ServerName { get; set; }

        public IWWeldaVoServer Server => WServerMgr.Instance.GetServer(this);

        /// <summary>The id made unique across servers, see <see cref="WServerUrlManager.GetInternalID"/>.</summary>
        public string InternalID { get; set; }

        public virtual WSTypes WSType { get; set; }

        public WSTypes ObjectType => WSType;

        public WSAccessRights EffectiveRights { get; set; }

        public bool HasSameID(IWObject wObject)
        {
            return wObject != null && string.Equals(ID, wObject.ID, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(ServerName) || string.IsNullOrEmpty(wObject.ServerName) || string.Equals(ServerName, wObject.ServerName, StringComparison.OrdinalIgnoreCase));
        }

        public virtual void SetAttributeByID(WSProfileAttributeID Attribute, object pVal) => Profile.SetAttributeByID(Attribute, pVal);

        public virtual object GetAttributeValueByID(WSProfileAttributeID Attribute) => Profile.GetAttributeValueByID(Attribute);

        /// <summary>
        /// Reads the object from the server's JSON: the item itself, or an answer whose "data"
        /// holds it. Returns the item read, or null for empty text.
        /// </summary>
        protected JObject Load(string json, string serverUrl)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            JObject item = JObject.Parse(json);
            if (item["data"] is JObject data)
            {
                item = data;
            }
            Profile.Load(item);
            ID = (string)item["id"];
            ServerName = string.IsNullOrEmpty(serverUrl) ? null : UrlUtil.GetRelativeUrl(serverUrl, true);
            InternalID = WServerUrlManager.GetInternalID(serverUrl, ID);
            return item;
        }

        public override string ToString() => ID;
    }
}
