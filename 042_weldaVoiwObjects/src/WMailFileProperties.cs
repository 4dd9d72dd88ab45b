using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The server document a mail file was saved from: its library and id.</summary>
    public class WMailFileProperties : IWMailFileProperties
    {
        public string Database { get; set; }

        public string DocumentId { get; set; }
    }
}
