namespace weldaVo.IWInterfaces
{
    /// <summary>One entry of a document's history (audit trail).</summary>
    public interface IWDocumentHistory
    {
        IWDocumentHistoryType activity_code { get; }
        string application { get; }
        string comments { get; }
        long duration { get; }
        int pages_printed { get; }
    }
}
