namespace weldaVo.IWInterfaces
{
    /// <summary>The connection settings of a server.</summary>
    public interface IWConnector
    {
        bool CloudWeldaVo { get; }
    }
}
