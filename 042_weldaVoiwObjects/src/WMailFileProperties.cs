using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The server document a mail file was saved from: its library and id.</summary>
    public class WMailFileProperties : IWMailFileProperties
    {
        public string Database { get; set; }

        public string DocumentId { get; set; }

        /// <summary>
        /// The properties in a mail file's custom XML part,
        /// &lt;WMailFileProperties Email=".." Database=".." DocumentId=".."/&gt;.
        /// </summary>
        public static WMailFileProperties FromXml(string xml)
        {
            System.Xml.Linq.XElement root = System.Xml.Linq.XElement.Parse(xml);
            return new WMailFileProperties
            {
                Database = (string)root.Attribute("Database"),
                DocumentId = (string)root.Attribute("DocumentId")
            };
        }
    }
}
