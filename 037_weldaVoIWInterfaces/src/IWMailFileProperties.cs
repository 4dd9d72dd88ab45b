namespace weldaVo.IWInterfaces
{
    /// <summary>Server id and library written into a mail file.</summary>
    public interface IWMailFileProperties
    {
        string Database { get; }
        string DocumentId { get; }
    }
}
