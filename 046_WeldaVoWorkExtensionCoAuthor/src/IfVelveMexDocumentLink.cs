namespace WeldaVoWork.Extension.CoAuthor
{
    /// <summary>The links (iwl, .nrl file) that open a document.</summary>
    public interface IfVelveMexDocumentLink
    {
    }
}
