namespace WeldaVoWork.Extension.CoAuthor
{
    /// <summary>
    /// An object of the document store as the co-authoring extension sees it: whether it is
    /// usable, and its object id ("!nrtdms:0:!session:…:!database:…:!document:n,v:").
    /// </summary>
    public interface IfVelveMexObject
    {
        bool IsOK { get; }

        string ObjectID { get; }
    }
}
