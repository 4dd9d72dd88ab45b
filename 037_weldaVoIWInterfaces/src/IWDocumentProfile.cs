namespace weldaVo.IWInterfaces
{
    /// <summary>The id and library of a document.</summary>
    public interface IWDocumentProfile
    {
        string DocumentID { get; }
        string DocumentLibrary { get; }
    }
}
