namespace weldaVo.IWInterfaces
{
    /// <summary>A file type (application alias) known to the server.</summary>
    public interface IWAppType
    {
        string ID { get; }
        string Description { get; }
    }
}
