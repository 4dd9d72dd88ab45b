using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>One entry of a document's history (audit trail): what was done, by which application, where.</summary>
    public class WDocumentHistory : IWDocumentHistory
    {
        public IWDocumentHistoryType activity_code { get; set; }
        public string application { get; set; }
        public string comments { get; set; }
        public long duration { get; set; }
        public string location { get; set; }
        public int pages_printed { get; set; }
        public string user { get; set; }
    }
}
