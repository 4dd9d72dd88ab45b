namespace weldaVo.IWInterfaces
{
    /// <summary>Reads the OLE links of a document.</summary>
    public interface IWOLELinkManager
    {
        IWDocument MainDocument { get; }
    }
}
