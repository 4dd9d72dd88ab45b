using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A document known only from a link to it: its id ("DB!123.4"), the server and, when given,
    /// its description. AlwaysLatest asks for the document's latest version rather than the one
    /// linked.
    /// </summary>
    public class WPartialDocument : WDocument, IWPartialDocument
    {
        public WPartialDocument(string id, string description, string serverName)
        {
            ID = id;
            Database = WDocProfileManager.GetDBNumVerFromID(id, out long number, out long version);
            DocNum = number;
            VersionNumber = version;
            ServerName = serverName;
            if (description != null)
            {
                Description = description;
            }
        }

        public bool AlwaysLatest { get; set; }
    }
}
