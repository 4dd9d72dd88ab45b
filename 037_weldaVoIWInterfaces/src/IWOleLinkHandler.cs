namespace weldaVo.IWInterfaces
{
    /// <summary>Finds OLE links to server documents.</summary>
    public interface IWOleLinkHandler
    {
        bool ContainsOleLink(IWDocument document, out IWOleLinkCounts counts);
    }
}
