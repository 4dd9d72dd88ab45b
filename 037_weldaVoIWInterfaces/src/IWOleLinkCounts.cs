namespace weldaVo.IWInterfaces
{
    /// <summary>Counts of the OLE links a document holds.</summary>
    public interface IWOleLinkCounts
    {
        int TotalWeldavoLinks();
    }
}
