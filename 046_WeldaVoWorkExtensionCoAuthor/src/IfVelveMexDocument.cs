namespace WeldaVoWork.Extension.CoAuthor
{
    /// <summary>
    /// A document (one version) of the document store as the co-authoring extension handles it.
    /// </summary>
    public interface IfVelveMexDocument
    {
        string CoAuthorCheckoutPath { get; }

        IfVelveMexLibrary Library { get; }

        long Number { get; }

        long Version { get; }
    }
}
