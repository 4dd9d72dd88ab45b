namespace WeldaVoWork.Extension.CoAuthor
{
    /// <summary>A user of the document store, e.g. the owner of a co-authoring check-out.</summary>
    public interface IfVelveMexUser
    {
    }
}
